// Stand-in for the runtime that the generated procedure is built on: only the members that it calls,
// with a SQLite data store (Microsoft.Data.Sqlite) and an HTTP client (System.Net.Http).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Xml.Linq;
using GeneXus.Application;
using GeneXus.Data;
using GeneXus.Utils;
using Microsoft.Data.Sqlite;

namespace GeneXus.Configuration {
   public static class Config
   {
      // An XML file of <appSettings><add key="…" value="…"/></appSettings>.
      public static string ConfigFileName = Path.Combine( AppContext.BaseDirectory, "client.exe.config");
   }
}

namespace GeneXus.Application {
   public interface IGxContext
   {
      short Gx_err { get; set; }
      LocalUtil localUtil { get; }
      Dictionary<string, IGxDataStore> DataStores { get; }
      IGxDataStore GetDataStore( string name );
      void SetDefaultTheme( string theme );
      void SetSubmitInitialConfig( IGxContext context );
      void CommitDataStores( string name );
      void CloseConnections( );
   }

   public class GxContext : IGxContext
   {
      public short Gx_err { get; set; }
      public LocalUtil localUtil { get; } = new LocalUtil( );
      public Dictionary<string, IGxDataStore> DataStores { get; } = new Dictionary<string, IGxDataStore>( );

      public IGxDataStore GetDataStore( string name )
      {
         return DataStores[name];
      }

      public void SetDefaultTheme( string theme )
      {
         // A batch procedure shows nothing, so this stand-in has no theme to set.
      }

      public void SetSubmitInitialConfig( IGxContext context )
      {
         // The submitted instance loads its own data stores from the same config file, so there is
         // nothing else to carry over.
      }

      public void CommitDataStores( string name )
      {
         foreach ( IGxDataStore ds in DataStores.Values )
            ds.Commit( );
      }

      public void CloseConnections( )
      {
         foreach ( IGxDataStore ds in DataStores.Values )
            ds.Close( );
      }
   }
}

namespace GeneXus.Data {
   public interface IGxDataStore
   {
      GxSmartCacheProvider SmartCacheProvider { get; }
      SqliteCommand CreateCommand( string sql );
      void Commit( );
      void Close( );
   }

   public class GxSmartCacheProvider
   {
      public void SetUpdated( string table )
      {
         // This stand-in caches no query results, so no cache entry can go stale.
      }
   }

   /// <summary>
   /// A SQLite file with one connection and one transaction, both opened on first use.
   /// </summary>
   public class GxDataStore : IGxDataStore
   {
      private string datasource ;
      private SqliteConnection connection ;
      private SqliteTransaction transaction ;

      public GxDataStore( string datasource )
      {
         this.datasource = datasource;
      }

      public GxSmartCacheProvider SmartCacheProvider { get; } = new GxSmartCacheProvider( );

      public SqliteCommand CreateCommand( string sql )
      {
         if ( connection == null )
         {
            connection = new SqliteConnection( "Data Source=" + datasource);
            connection.Open( );
         }
         transaction ??= connection.BeginTransaction( );
         SqliteCommand cmd = connection.CreateCommand( );
         cmd.Transaction = transaction;
         cmd.CommandText = sql;
         return cmd;
      }

      public void Commit( )
      {
         transaction?.Commit( );
         transaction = null;
      }

      public void Close( )
      {
         transaction?.Dispose( );
         transaction = null;
         connection?.Dispose( );
         connection = null;
      }
   }

   public static class DataStoreUtil
   {
      public static void LoadDataStores( IGxContext context )
      {
         string datasource = XDocument.Load( Configuration.Config.ConfigFileName).Descendants( "add")
            .First( add => (string)add.Attribute( "key") == "Connection-Default-Datasource").Attribute( "value").Value;
         context.DataStores["Default"] = new GxDataStore( datasource);
      }
   }
}

namespace GeneXus.Data.NTier {
   /// <summary>
   /// The SQL of a procedure's cursors, how their rows go into its buffers and how an update's
   /// parameters are set.
   /// </summary>
   public interface IDataStoreHelper
   {
      string getSql( int cursor );
      void getResults( int cursor, System.Data.IDataRecord rslt, Object[] buf );
      void setParameters( int cursor, SqliteParameterCollection stmt, Object[] parms );
   }

   public interface IDataStoreProvider
   {
      void execute( int cursor );
      void execute( int cursor, Object[] parms );
      void readNext( int cursor );
      int getStatus( int cursor );
      void close( int cursor );
   }

   public class DataStoreProvider : IDataStoreProvider
   {
      private IGxDataStore ds ;
      private IDataStoreHelper helper ;
      private Object[][] buffers ;
      private SqliteDataReader[] readers ;
      private int[] status ;

      public DataStoreProvider( IGxContext context, IDataStoreHelper helper, Object[][] buffers )
      {
         ds = context.GetDataStore( "Default");
         this.helper = helper;
         this.buffers = buffers;
         readers = new SqliteDataReader[buffers.Length];
         status = new int[buffers.Length];
      }

      public void execute( int cursor )
      {
         readers[cursor] = ds.CreateCommand( helper.getSql( cursor)).ExecuteReader( );
         readNext( cursor);
      }

      public void execute( int cursor, Object[] parms )
      {
         SqliteCommand cmd = ds.CreateCommand( helper.getSql( cursor));
         helper.setParameters( cursor, cmd.Parameters, parms);
         cmd.ExecuteNonQuery( );
      }

      public void readNext( int cursor )
      {
         // 101 tells that there is no row.
         status[cursor] = readers[cursor].Read( ) ? 0 : 101;
         if ( status[cursor] == 0 )
            helper.getResults( cursor, readers[cursor], buffers[cursor]);
      }

      public int getStatus( int cursor )
      {
         return status[cursor];
      }

      public void close( int cursor )
      {
         readers[cursor]?.Dispose( );
         readers[cursor] = null;
      }
   }
}

namespace GeneXus.Procedure {
   public abstract class GXProcedure
   {
      protected IGxContext context ;
      protected bool IsMain ;

      public abstract void initialize( );

      protected void exitApplication( )
      {
         // Main returns the exit code itself, so this stand-in has no application to end.
      }
   }
}

namespace GeneXus.Http.Client {
   /// <summary>
   /// Sends its variables as a form body to http://Host:Port/BaseURL/name. HttpClient honours the
   /// http_proxy setting.
   /// </summary>
   public class GxHttpClient
   {
      private static readonly HttpClient client = new HttpClient( );
      private List<KeyValuePair<string, string>> variables = new List<KeyValuePair<string, string>>( );

      public GxHttpClient( IGxContext context )
      {
      }

      public string Host { get; set; }
      public int Port { get; set; }
      public string BaseURL { get; set; }

      public void AddVariable( string name, string value )
      {
         variables.Add( new KeyValuePair<string, string>( name, value));
      }

      public void Execute( string method, string name )
      {
         HttpRequestMessage request = new HttpRequestMessage( new HttpMethod( method), "http://" + Host + ":" + Port + "/" + BaseURL + "/" + name);
         request.Content = new FormUrlEncodedContent( variables);
         client.Send( request).Dispose( );
      }
   }
}

namespace GeneXus.Utils {
   public static class StringUtil
   {
      public static string Trim( string s )
      {
         return s.Trim( );
      }

      // The number right-aligned in a field of length characters.
      public static string Str( decimal value, int length, int decimals )
      {
         return value.ToString( "F" + decimals, CultureInfo.InvariantCulture).PadLeft( length);
      }

      public static int StrCmp( string a, string b )
      {
         return string.CompareOrdinal( a, b);
      }
   }

   public static class DateTimeUtil
   {
      public static DateTime ResetTime( DateTime date )
      {
         return date.Date;
      }
   }

   public static class GXUtil
   {
      public static void SaveToEventLog( string source, Exception e )
      {
         Console.Error.WriteLine( source + ": " + e.Message);
      }
   }

   public class LocalUtil
   {
      // The date as day, month and year, the year in yearDigits digits.
      public string DToC( DateTime date, int yearDigits, string separator )
      {
         return date.ToString( "dd'" + separator + "'MM'" + separator + "'" + new string( 'y', yearDigits), CultureInfo.InvariantCulture);
      }
   }
}
