using System;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using GeneXus.Application;
using GeneXus.Configuration;
using GeneXus.Data;
using GeneXus.Programs;
using Microsoft.Data.Sqlite;
using Xunit;

public class asincronizaainstalacionesTests
{
   // Reports in key order: company 1 (flag 0), company 2 (NULL, and one already true), company 3,
   // which has no installation (flag 0).
   const string Synchronized = "1,1,1,0";

   static asincronizaainstalacionesTests( )
   {
      // The stand-in sync server, reached as the program reaches it: through http_proxy, set
      // before any HttpClient reads it.
      Environment.SetEnvironmentVariable( "http_proxy", "http://127.0.0.1:18085");
      // The server's entry point runs on a background thread, so its never-returning Run ends with
      // the test process.
      new Thread( ( ) => typeof(Program).Assembly.EntryPoint.Invoke( null, new object[] { new[] { "--urls", "http://127.0.0.1:18085" } })) { IsBackground = true }.Start( );
      for ( int i = 0; ; i++ )
      {
         // Polls the port every 100 ms; when i reaches 100 (about ten seconds) the filter fails
         // and the SocketException escapes, failing every test in the class.
         try { new TcpClient( "127.0.0.1", 18085).Dispose( ); return; }
         catch ( SocketException ) when ( i < 100 ) { Thread.Sleep( 100); }
      }
   }

   static string NewConfig( out string db )
   {
      // A new directory per call, so no two tests share a database or config.
      string dir = Directory.CreateTempSubdirectory( ).FullName;
      db = Path.Combine( dir, "instalaciones.db");
      // The schema script and the inserts go in as one multi-statement command; instalaciones.sql
      // is read from the working directory.
      Query( db, File.ReadAllText( "instalaciones.sql") +
         "INSERT INTO Empresa VALUES (1, 210000000012, 'Uno SA', 'Calle 1', 3), (2, 5, 'Dos SRL', 'Calle 2', 1), (3, 7, 'Tres SA', 'Calle 3', 2);" +
         "INSERT INTO Instalacion VALUES (1, 'INST-1'), (2, 'INST-2');" +
         "INSERT INTO ResumenPendienteHistorico VALUES (1, '2026-12-01', 1, '<r/>', 'P', 0), (2, '2026-12-02', 1, '<r/>', NULL, NULL), (2, '2026-12-02', 2, '<r/>', 'P', 1), (3, '2026-12-03', 1, '<r/>', 'P', 0);");
      string config = Path.Combine( dir, "client.exe.config");
      File.WriteAllText( config, "<appSettings><add key=\"Connection-Default-Datasource\" value=\"" + db + "\"/></appSettings>");
      return config;
   }

   static string Query( string db, string sql )
   {
      using SqliteConnection connection = new SqliteConnection( "Data Source=" + db + ";Pooling=false");
      connection.Open( );
      SqliteCommand cmd = connection.CreateCommand( );
      cmd.CommandText = sql;
      return cmd.ExecuteScalar( )?.ToString( );
   }

   static string Flags( string db )
   {
      // Ordering by the first three columns follows the report key, and NULL is spelled out,
      // giving a list such as 1,1,1,0.
      return Query( db, "SELECT group_concat(IFNULL(ResumenHistoricoSincronizado, 'NULL')) FROM (SELECT * FROM ResumenPendienteHistorico ORDER BY 1, 2, 3)");
   }

   [Fact]
   public void MainSendsInstallationsAndReportsAndCommits( )
   {
      string config = NewConfig( out string db);
      Assert.Equal( 0, asincronizaainstalaciones.Main( new[] { @"\config:" + config }));
      Assert.Equal( Synchronized, Flags( db));
   }

   [Fact]
   public void MainWithMissingConfigReturnsOne( )
   {
      // No file exists at that path, and the test expects Main to report this as exit code 1.
      Assert.Equal( 1, asincronizaainstalaciones.Main( new[] { @"\config:" + Path.Combine( Path.GetTempPath( ), "missing.config") }));
   }

   [Fact]
   public void ExecuteSubmitRunsTheBatchOnThePool( )
   {
      // The static path set here is also what the submitted run reads when it loads its own data
      // stores.
      Config.ConfigFileName = NewConfig( out string db);
      new asincronizaainstalaciones( ).executeSubmit( );
      // executeSubmit returns before the work is done, so this waits up to 300 times 100 ms (30
      // seconds) for the flags.
      for ( int i = 0; i < 300 && Flags( db) != Synchronized; i++ )
         Thread.Sleep( 100);
      Assert.Equal( Synchronized, Flags( db));
   }

   [Fact]
   public void ExecuteOnCallersContextCommitsAndLeavesConnectionOpen( )
   {
      Config.ConfigFileName = NewConfig( out string db);
      IGxContext context = new GxContext( );
      // The caller's context needs its Default store loaded before execute can use it.
      DataStoreUtil.LoadDataStores( context);
      new asincronizaainstalaciones( context).execute( );
      Assert.Equal( Synchronized, Flags( db));
      // The caller's connection is still usable.
      Assert.Equal( "4", context.GetDataStore( "Default").CreateCommand( "SELECT count(*) FROM ResumenPendienteHistorico").ExecuteScalar( ).ToString( ));
      // Disposes the transaction and connection that the test's context opened.
      context.CloseConnections( );
   }
}
