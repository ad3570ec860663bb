// Stand-in for the sync server: it keeps the installations posted to it and answers the
// WSAltaReportes SOAP call with Error 0 only for a RUT that has posted an installation.
using System.Collections.Concurrent;
using System.Xml.Linq;

WebApplication app = WebApplication.Create( args);
ConcurrentDictionary<string, string> installations = new ConcurrentDictionary<string, string>( );
XNamespace soap = "http://schemas.xmlsoap.org/soap/envelope/";
XNamespace ns = "appinstalaciones";

app.MapPost( "/appinstalaciones/aWPAltaInstalacion.aspx", async ( HttpRequest request ) => {
   IFormCollection form = await request.ReadFormAsync( );
   installations[form["RUT"]] = form["INSTALACIONID"];
   Console.WriteLine( $"installation {form["INSTALACIONID"]} of RUT {form["RUT"]} ({form["EMPRESARAZONSOCIAL"]})");
   return "OK";
});

app.MapPost( "/appinstalaciones/awsaltareportes.aspx", async ( HttpRequest request ) => {
   XElement call = await XElement.LoadAsync( request.Body, LoadOptions.None, default);
   string rut = call.Descendants( ns + "Rut").First( ).Value;
   bool known = installations.ContainsKey( rut);
   Console.WriteLine( $"report {call.Descendants( ns + "Reportefecha").First( ).Value} #{call.Descendants( ns + "Reportesecuencia").First( ).Value} of RUT {rut}: {( known ? "taken" : "refused")}");
   XElement reply = new XElement( soap + "Envelope", new XElement( soap + "Body", new XElement( ns + "WSAltaReportes.ExecuteResponse",
      new XElement( ns + "Error", known ? 0 : 1),
      new XElement( ns + "ErrorDesc", known ? "" : "No installation for RUT " + rut))));
   return Results.Text( reply.ToString( ), "text/xml");
});

app.Run( );
