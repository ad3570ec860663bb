/*
 * Copies data from the local database to a remote installations service in two passes. First it
 * reads every installation joined with its company and posts that company's identifiers over HTTP,
 * one request per row. Then it reads the report-history rows whose sync flag is false or null and
 * sends each one through the SdtWSAltaReportes proxy. A row whose call returns error 0 has its
 * flag set to true by the update cursor, and everything is committed once in cleanup. initialize
 * must run before executePrivate, because it creates the single-slot buffers that the helper class
 * fills for each row and the A fields copy out of.
 */
using System;
using GeneXus.Application;
using GeneXus.Configuration;
using GeneXus.Data;
using GeneXus.Data.NTier;
using GeneXus.Http.Client;
using GeneXus.Procedure;
using GeneXus.Utils;

namespace GeneXus.Programs {
   public class asincronizaainstalaciones : GXProcedure {
      /// <summary>
      /// Entry point for running as a standalone process: it returns 0 on success and 1 when any
      /// exception escapes, after logging it and printing it.
      /// </summary>
      public static int Main( string[] args )
      {
         try
         {
            System.Collections.ArrayList aList = new System.Collections.ArrayList();
            foreach ( string arg in args )
            {
               // The prefix is eight characters long, so Substring(8) keeps the rest; for example
               // "\config:app.config" sets the configuration file name to "app.config".
               if ( arg.StartsWith( @"\config:" ) )
                  Config.ConfigFileName = arg.Substring(8);
               else
                  aList.Add(arg);
            }
            args = (string[]) aList.ToArray(typeof(string));
            new asincronizaainstalaciones().execute();
            return 0 ;
         }
         catch ( Exception e )
         {
            GXUtil.SaveToEventLog( "Design", e);
            Console.WriteLine(e.ToString());
            return 1 ;
         }
      }

      public void executeCmdLine( String[] args)
      {
         execute();
      }

      /// <summary>
      /// Standalone constructor: it builds its own context and data stores, and IsMain = true makes
      /// cleanup close the connections this instance opened.
      /// </summary>
      public asincronizaainstalaciones()
      {
         context = new GxContext( );
         DataStoreUtil.LoadDataStores( context);
         dsDefault = context.GetDataStore("Default");
         IsMain = true;
         context.SetDefaultTheme("Classic");
      }

      /// <summary>
      /// Nested-call constructor: it shares the caller's context, and IsMain = false leaves closing
      /// the connections to the caller.
      /// </summary>
      public asincronizaainstalaciones( IGxContext context)
      {
         this.context = context;
         IsMain = false;
         dsDefault = context.GetDataStore("Default");
      }

      public void release( )
      {
      }

      public void execute( )
      {
         initialize();
         executePrivate();
      }

      /// <summary>
      /// Runs the work in the background on a separate instance whose context copies this context's
      /// submit configuration. It is initialized here so its buffers exist before the thread-pool
      /// callback runs executePrivate.
      /// </summary>
      public void executeSubmit( )
      {
         asincronizaainstalaciones objasincronizaainstalaciones;
         objasincronizaainstalaciones = new asincronizaainstalaciones();
         objasincronizaainstalaciones.context.SetSubmitInitialConfig(context);
         objasincronizaainstalaciones.initialize();
         System.Threading.ThreadPool.QueueUserWorkItem( new System.Threading.WaitCallback( executePrivateCatch ), objasincronizaainstalaciones);
      }

      /// <summary>
      /// Catches everything because an unhandled exception on a thread-pool thread would end the
      /// process; the error is only logged and printed.
      /// </summary>
      void executePrivateCatch( object stateInfo )
      {
         try
         {
            ((asincronizaainstalaciones)stateInfo).executePrivate();
         }
         catch ( Exception e )
         {
            GXUtil.SaveToEventLog( "Design", e);
            Console.WriteLine(e.ToString());
         }
      }

      void executePrivate( )
      {
         /* Using cursor P008R2 */
         pr_default.execute(0);
         while ( (pr_default.getStatus(0) != 101) )
         {
            // getResults refills element 0 of each buffer on every fetch, so these copies hold the
            // current row only.
            A1EmpresaId = P008R2_A1EmpresaId[0];
            A169EmpresaRUC = P008R2_A169EmpresaRUC[0];
            A170EmpresaRazonSocial = P008R2_A170EmpresaRazonSocial[0];
            A175EmpresaDomicilio = P008R2_A175EmpresaDomicilio[0];
            A391InstalacionId = P008R2_A391InstalacionId[0];
            A223EmpresaCdgDgiSucPrincipal = P008R2_A223EmpresaCdgDgiSucPrincipal[0];
            // A fresh client is built for each installation, so every POST carries just this row's
            // form variables.
            AV8HttpClient = new GxHttpClient( context);
            AV8HttpClient.Host = "sync-server.example";
            AV8HttpClient.Port = 80;
            AV8HttpClient.BaseURL = "appinstalaciones";
            // Str formats the number with no decimals in a 12-character field, and Trim removes
            // the padding spaces before it is sent.
            AV8HttpClient.AddVariable("RUT", StringUtil.Trim( StringUtil.Str( A169EmpresaRUC, 12, 0)));
            AV8HttpClient.AddVariable("EMPRESARAZONSOCIAL", StringUtil.Trim( A170EmpresaRazonSocial));
            AV8HttpClient.AddVariable("EMPRESADIRECCION", StringUtil.Trim( A175EmpresaDomicilio));
            AV8HttpClient.AddVariable("INSTALACIONID", StringUtil.Trim( A391InstalacionId));
            AV8HttpClient.AddVariable("EMPRESASUCURSALDGI", StringUtil.Trim( StringUtil.Str( A223EmpresaCdgDgiSucPrincipal, 4, 0)));
            AV8HttpClient.Execute("POST", "aWPAltaInstalacion.aspx");
            pr_default.readNext(0);
         }
         pr_default.close(0);
         // Selects the web-service branch below for every history row.
         AV16FormaEjecutar = "WEBSERVICES";
         /* Using cursor P008R3 */
         pr_default.execute(1);
         // Cursor 1 only yields rows whose flag is false or null, so a row that was marked true in
         // an earlier run is not sent again.
         while ( (pr_default.getStatus(1) != 101) )
         {
            A1EmpresaId = P008R3_A1EmpresaId[0];
            A492ResumenHistoricoSincronizado = P008R3_A492ResumenHistoricoSincronizado[0];
            // The n flag is true when the column was null; the update binds null instead of the
            // value whenever it is set.
            n492ResumenHistoricoSincronizado = P008R3_n492ResumenHistoricoSincronizado[0];
            A169EmpresaRUC = P008R3_A169EmpresaRUC[0];
            A212ResumenPendienteFecha = P008R3_A212ResumenPendienteFecha[0];
            A215ResumenHisoricoSecuencia = P008R3_A215ResumenHisoricoSecuencia[0];
            A217ResumenHistoricoEstado = P008R3_A217ResumenHistoricoEstado[0];
            n217ResumenHistoricoEstado = P008R3_n217ResumenHistoricoEstado[0];
            A216ResumenHistoricoXML = P008R3_A216ResumenHistoricoXML[0];
            if ( StringUtil.StrCmp(AV16FormaEjecutar, "POST") == 0 )
            {
               AV8HttpClient = new GxHttpClient( context);
               AV8HttpClient.Host = "sync-server.example";
               AV8HttpClient.Port = 80;
               AV8HttpClient.BaseURL = "appinstalaciones";
               AV8HttpClient.AddVariable("RUT", StringUtil.Trim( StringUtil.Str( A169EmpresaRUC, 12, 0)));
               AV8HttpClient.AddVariable("REPORTEFECHA", context.localUtil.DToC( A212ResumenPendienteFecha, 2, "/"));
               AV8HttpClient.AddVariable("REPORTESECUENCIA", StringUtil.Str( A215ResumenHisoricoSecuencia, 4, 0));
               AV8HttpClient.AddVariable("REPORTEXML", "Prueba fijo");
               AV8HttpClient.AddVariable("REPORTEESTADO", StringUtil.Trim( A217ResumenHistoricoEstado));
               AV8HttpClient.Execute("POST", "aWPAltaReportes.aspx");
            }
            else if ( StringUtil.StrCmp(AV16FormaEjecutar, "WEBSERVICES") == 0 )
            {
               // ResetTime drops the time of day, so only the date of the pending summary is sent;
               // AV18Error and AV19ErrorDesc receive the outcome.
               AV17WSAltaReportes.execute(A169EmpresaRUC, DateTimeUtil.ResetTime( A212ResumenPendienteFecha ), A215ResumenHisoricoSecuencia, A216ResumenHistoricoXML, A217ResumenHistoricoEstado, ref  AV18Error, ref  AV19ErrorDesc );
               // Only error 0 marks the row synchronized and clears its null flag so the true
               // value is written; any other code leaves the fields as read.
               if ( AV18Error == 0 )
               {
                  A492ResumenHistoricoSincronizado = true;
                  n492ResumenHistoricoSincronizado = false;
               }
            }
            /* Using cursor P008R4 */
            pr_default.execute(2, new Object[] {n492ResumenHistoricoSincronizado, A492ResumenHistoricoSincronizado, A1EmpresaId, A212ResumenPendienteFecha, A215ResumenHisoricoSecuencia});
            // The update runs for every row. For example, a null-flag row whose call fails keeps
            // n492 = true, so it is rewritten as null and cursor 1 picks it up again next run. The
            // same row with error 0 is written as true.
            pr_default.close(2);
            // Marks the table as changed in the smart cache so cached results for
            // ResumenPendienteHistorico are not reused after this update.
            dsDefault.SmartCacheProvider.SetUpdated("ResumenPendienteHistorico") ;
            pr_default.readNext(1);
         }
         pr_default.close(1);
         cleanup();
      }

      public void cleanup( )
      {
         // The updates made through cursor 2 are committed only here, in one commit at the end. An
         // exception in executePrivate skips this call.
         context.CommitDataStores("SincronizaAInstalaciones");
         CloseOpenCursors();
         if ( IsMain )
         {
            context.CloseConnections();
         }
         exitApplication();
      }

      protected void CloseOpenCursors( )
      {
      }

      public override void initialize( )
      {
         P008R2_A1EmpresaId = new long[1] ;
         P008R2_A169EmpresaRUC = new long[1] ;
         P008R2_A170EmpresaRazonSocial = new string[] {""} ;
         P008R2_A175EmpresaDomicilio = new string[] {""} ;
         P008R2_A391InstalacionId = new string[] {""} ;
         P008R2_A223EmpresaCdgDgiSucPrincipal = new short[1] ;
         A170EmpresaRazonSocial = "";
         A175EmpresaDomicilio = "";
         A391InstalacionId = "";
         AV8HttpClient = new GxHttpClient( context);
         AV16FormaEjecutar = "";
         P008R3_A1EmpresaId = new long[1] ;
         P008R3_A492ResumenHistoricoSincronizado = new bool[] {false} ;
         P008R3_n492ResumenHistoricoSincronizado = new bool[] {false} ;
         P008R3_A169EmpresaRUC = new long[1] ;
         P008R3_A212ResumenPendienteFecha = new DateTime[] {DateTime.MinValue} ;
         P008R3_A215ResumenHisoricoSecuencia = new short[1] ;
         P008R3_A217ResumenHistoricoEstado = new string[] {""} ;
         P008R3_n217ResumenHistoricoEstado = new bool[] {false} ;
         P008R3_A216ResumenHistoricoXML = new string[] {""} ;
         A212ResumenPendienteFecha = DateTime.MinValue;
         A217ResumenHistoricoEstado = "";
         A216ResumenHistoricoXML = "";
         AV17WSAltaReportes = new SdtWSAltaReportes(context);
         AV19ErrorDesc = "";
         // Each inner array lists one cursor's output buffers in the index order that getResults
         // writes to. Cursor 2 is the update, returns no rows and so has none.
         pr_default = new DataStoreProvider(context, new asincronizaainstalaciones__default(),
             new Object[][] {
                 new Object[] {
                 P008R2_A1EmpresaId, P008R2_A169EmpresaRUC, P008R2_A170EmpresaRazonSocial, P008R2_A175EmpresaDomicilio, P008R2_A391InstalacionId, P008R2_A223EmpresaCdgDgiSucPrincipal
                 }
                 , new Object[] {
                 P008R3_A1EmpresaId, P008R3_A492ResumenHistoricoSincronizado, P008R3_n492ResumenHistoricoSincronizado, P008R3_A169EmpresaRUC, P008R3_A212ResumenPendienteFecha, P008R3_A215ResumenHisoricoSecuencia, P008R3_A217ResumenHistoricoEstado, P008R3_n217ResumenHistoricoEstado, P008R3_A216ResumenHistoricoXML
                 }
                 , new Object[] {
                 }
             }
         );
         context.Gx_err = 0;
      }

      /// <summary>
      /// Fields prefixed A hold the current row's column values and fields prefixed n hold its null
      /// indicators; both are shared between the read loops and the update parameters.
      /// </summary>
      private short A223EmpresaCdgDgiSucPrincipal ;
      private short A215ResumenHisoricoSecuencia ;
      private short AV18Error ;
      private long A1EmpresaId ;
      private long A169EmpresaRUC ;
      private String AV16FormaEjecutar ;
      private String A217ResumenHistoricoEstado ;
      private String AV19ErrorDesc ;
      private DateTime A212ResumenPendienteFecha ;
      private bool A492ResumenHistoricoSincronizado ;
      private bool n492ResumenHistoricoSincronizado ;
      private bool n217ResumenHistoricoEstado ;
      private String A216ResumenHistoricoXML ;
      private String A170EmpresaRazonSocial ;
      private String A175EmpresaDomicilio ;
      private String A391InstalacionId ;
      private IGxDataStore dsDefault ;
      private IDataStoreProvider pr_default ;
      /// <summary>
      /// One-element arrays that the data store helper writes each fetched row into.
      /// </summary>
      private long[] P008R2_A1EmpresaId ;
      private long[] P008R2_A169EmpresaRUC ;
      private String[] P008R2_A170EmpresaRazonSocial ;
      private String[] P008R2_A175EmpresaDomicilio ;
      private String[] P008R2_A391InstalacionId ;
      private short[] P008R2_A223EmpresaCdgDgiSucPrincipal ;
      private long[] P008R3_A1EmpresaId ;
      private bool[] P008R3_A492ResumenHistoricoSincronizado ;
      private bool[] P008R3_n492ResumenHistoricoSincronizado ;
      private long[] P008R3_A169EmpresaRUC ;
      private DateTime[] P008R3_A212ResumenPendienteFecha ;
      private short[] P008R3_A215ResumenHisoricoSecuencia ;
      private String[] P008R3_A217ResumenHistoricoEstado ;
      private bool[] P008R3_n217ResumenHistoricoEstado ;
      private String[] P008R3_A216ResumenHistoricoXML ;
      private GxHttpClient AV8HttpClient ;
      private SdtWSAltaReportes AV17WSAltaReportes ;
   }

   /// <summary>
   /// Supplies the SQL text, row decoding and parameter binding for the three cursors used by
   /// pr_default: 0 and 1 read, 2 updates.
   /// </summary>
   public class asincronizaainstalaciones__default : GeneXus.Data.NTier.IDataStoreHelper
   {
      public string getSql( int cursor )
      {
         switch ( cursor )
         {
               case 0 :
                  // Yields one row per installation, so a company with several installations is
                  // posted once for each of them.
                  return "SELECT T1.EmpresaId, T2.EmpresaRUC, T2.EmpresaRazonSocial, T2.EmpresaDomicilio, T1.InstalacionId, T2.EmpresaCdgDgiSucPrincipal FROM (Instalacion T1 INNER JOIN Empresa T2 ON T2.EmpresaId = T1.EmpresaId) ORDER BY T1.EmpresaId, T1.InstalacionId" ;
               case 1 :
                  // Ordered by company, date and sequence, so each company's reports are sent in
                  // order.
                  return "SELECT T1.EmpresaId, T1.ResumenHistoricoSincronizado, T2.EmpresaRUC, T1.ResumenPendienteFecha, T1.ResumenHisoricoSecuencia, T1.ResumenHistoricoEstado, T1.ResumenHistoricoXML FROM (ResumenPendienteHistorico T1 INNER JOIN Empresa T2 ON T2.EmpresaId = T1.EmpresaId) WHERE (T1.ResumenHistoricoSincronizado = 0 OR T1.ResumenHistoricoSincronizado IS NULL) ORDER BY T1.EmpresaId, T1.ResumenPendienteFecha, T1.ResumenHisoricoSecuencia" ;
               default :
                  // The three key columns in the WHERE clause identify one history row, the same
                  // one just read through cursor 1.
                  return "UPDATE ResumenPendienteHistorico SET ResumenHistoricoSincronizado=@ResumenHistoricoSincronizado WHERE EmpresaId = @EmpresaId AND ResumenPendienteFecha = @ResumenPendienteFecha AND ResumenHisoricoSecuencia = @ResumenHisoricoSecuencia" ;
         }
      }

      public void getResults( int cursor ,
                              System.Data.IDataRecord rslt ,
                              Object[] buf )
      {
         switch ( cursor )
         {
               case 0 :
                  ((long[]) buf[0])[0] = rslt.GetInt64(0) ;
                  ((long[]) buf[1])[0] = rslt.GetInt64(1) ;
                  ((String[]) buf[2])[0] = rslt.GetString(2) ;
                  ((String[]) buf[3])[0] = rslt.GetString(3) ;
                  ((String[]) buf[4])[0] = rslt.GetString(4) ;
                  ((short[]) buf[5])[0] = rslt.GetInt16(5) ;
                  return;
               case 1 :
                  ((long[]) buf[0])[0] = rslt.GetInt64(0) ;
                  ((bool[]) buf[2])[0] = rslt.IsDBNull(1) ;
                  ((bool[]) buf[1])[0] = ( rslt.IsDBNull(1) ? false : rslt.GetBoolean(1) ) ;
                  ((long[]) buf[3])[0] = rslt.GetInt64(2) ;
                  ((DateTime[]) buf[4])[0] = rslt.GetDateTime(3) ;
                  ((short[]) buf[5])[0] = rslt.GetInt16(4) ;
                  ((bool[]) buf[7])[0] = rslt.IsDBNull(5) ;
                  ((String[]) buf[6])[0] = ( rslt.IsDBNull(5) ? "" : rslt.GetString(5) ) ;
                  ((String[]) buf[8])[0] = rslt.GetString(6) ;
                  return;
         }
      }

      public void setParameters( int cursor ,
                                 Microsoft.Data.Sqlite.SqliteParameterCollection stmt ,
                                 Object[] parms )
      {
         // Cursor 2, the update. The date is bound in the form that the column holds.
         stmt.AddWithValue( "@ResumenHistoricoSincronizado", ( (bool)parms[0] ? DBNull.Value : parms[1] ));
         // parms follows the array passed to execute(2): null flag, flag value, company id, date
         // and sequence.
         stmt.AddWithValue( "@EmpresaId", parms[2]);
         // Formatting with only year, month and day drops any time of day, so the key compares on
         // the date alone.
         stmt.AddWithValue( "@ResumenPendienteFecha", ((DateTime)parms[3]).ToString( "yyyy-MM-dd"));
         stmt.AddWithValue( "@ResumenHisoricoSecuencia", parms[4]);
      }
   }

}
