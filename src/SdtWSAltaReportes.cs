/*
 * Builds a SOAP 1.1 envelope from the five report fields in the "appinstalaciones" namespace and
 * posts it to the sync server. It then copies the reply's Error and ErrorDesc into the two ref
 * parameters, searching the whole reply so the wrapper element's name does not matter.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Xml.Linq;
using GeneXus.Application;

namespace GeneXus.Programs {
   /// <summary>
   /// Proxy of the WSAltaReportes web service: a SOAP 1.1 call that sends one report and reads the
   /// service's Error and ErrorDesc from the reply.
   /// </summary>
   public class SdtWSAltaReportes
   {
      /// <summary>
      /// One client is shared by every instance and call; the constructor's context is not kept.
      /// </summary>
      private static readonly HttpClient client = new HttpClient( );

      public SdtWSAltaReportes( IGxContext context )
      {
      }

      public void execute( long aP0_Rut ,
                           DateTime aP1_Reportefecha ,
                           long aP2_Reportesecuencia ,
                           String aP3_Reportexml ,
                           String aP4_Reporteestado ,
                           ref short aP5_Error ,
                           ref String aP6_ErrorDesc )
      {
         XNamespace soap = "http://schemas.xmlsoap.org/soap/envelope/";
         XNamespace ns = "appinstalaciones";
         // XElement writes the DateTime in xsd:dateTime form and the longs as plain digits, so a
         // date of 2026-12-01 goes as 2026-12-01T00:00:00.
         XElement envelope = new XElement( soap + "Envelope", new XElement( soap + "Body", new XElement( ns + "WSAltaReportes.Execute",
            new XElement( ns + "Rut", aP0_Rut),
            new XElement( ns + "Reportefecha", aP1_Reportefecha),
            new XElement( ns + "Reportesecuencia", aP2_Reportesecuencia),
            new XElement( ns + "Reportexml", aP3_Reportexml),
            new XElement( ns + "Reporteestado", aP4_Reporteestado))));
         HttpRequestMessage request = new HttpRequestMessage( HttpMethod.Post, "http://sync-server.example/appinstalaciones/awsaltareportes.aspx");
         request.Headers.Add( "SOAPAction", "appinstalaciones/WSAltaReportes.Execute");
         request.Content = new StringContent( envelope.ToString( ), System.Text.Encoding.UTF8, "text/xml");
         // Send and .Result hold the calling thread until the whole reply is read, and a body that
         // is not XML makes Parse throw.
         XElement reply = XElement.Parse( client.Send( request).Content.ReadAsStringAsync( ).Result);
         // First throws if the reply has no Error element, and short.Parse throws if its text is
         // not a number.
         aP5_Error = short.Parse( reply.Descendants( ns + "Error").First( ).Value);
         aP6_ErrorDesc = reply.Descendants( ns + "ErrorDesc").First( ).Value;
      }
   }
}
