/* Stand-in for the GeneXus .NET runtime (procedures, context, utilities, messages, settings), written from
   the calls of the generated files; SQLite stands in for Informix (see GxData.cs). */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using GeneXus.Application;
using GeneXus.Data;
using GeneXus.Data.NTier;
namespace GeneXus.Configuration
{
   public static class Config
   {
      /* The SQLite file that holds owner gam's tables. */
      public static string DataSource
      {
         get {
            // The value comes from the GX_DATASOURCE environment variable and falls back to gam.db
            // in the working directory. The GeneXus runtime takes its connection settings from the
            // application's configuration instead.
            return Environment.GetEnvironmentVariable("GX_DATASOURCE") ?? "gam.db" ;
         }
      }

   }

}

namespace GeneXus.Application
{
   public interface IGxContext
   {
      short Gx_err
      {
         get ;
         set ;
      }

      IGxDataStore GetDataStore( string id ) ;

      void SetDefaultTheme( string theme ) ;

      void SetSubmitInitialConfig( IGxContext context ) ;

      void CommitDataStores( string callerName ,
                             IDataStoreProvider dataStoreProvider ) ;

      void CloseConnections( ) ;

   }

   public class GxContext : IGxContext
   {
      public Dictionary<string, IGxDataStore> DataStores = new Dictionary<string, IGxDataStore>() ;
      public string DefaultTheme = "" ;

      public short Gx_err
      {
         get ;
         set ;
      }

      public IGxDataStore GetDataStore( string id )
      {
         return DataStores[id] ;
      }

      public void SetDefaultTheme( string theme )
      {
         DefaultTheme = theme ;
      }

      public void SetSubmitInitialConfig( IGxContext context )
      {
         DefaultTheme = ((GxContext) context).DefaultTheme ;
      }

      public void CommitDataStores( string callerName ,
                                    IDataStoreProvider dataStoreProvider )
      {
         foreach ( IGxDataStore ds in DataStores.Values )
         {
            ds.Db.Commit();
         }
      }

      public void CloseConnections( )
      {
         foreach ( IGxDataStore ds in DataStores.Values )
         {
            ds.Db.Close();
         }
      }

   }

}

namespace GeneXus.Procedure
{
   public abstract class GXProcedure
   {
      public IGxContext context ;
      public bool IsMain ;

      public abstract void initialize( ) ;

      public abstract void cleanup( ) ;

      /* The host process goes on: a submitted procedure ends here on a pool thread. */
      public void ExitApp( )
      {
      }

      public WaitCallback PropagateCulture( WaitCallback action )
      {
         CultureInfo culture = CultureInfo.CurrentCulture ;
         CultureInfo uiCulture = CultureInfo.CurrentUICulture ;
         return stateInfo => {
            CultureInfo.CurrentCulture = culture ;
            CultureInfo.CurrentUICulture = uiCulture ;
            action(stateInfo);
         } ;
      }

   }

}

namespace GeneXus.Utils
{
   public static class GXUtil
   {
      public static void SaveToEventLog( string source ,
                                         Exception e )
      {
         Console.Error.WriteLine(source + ": " + e) ;
      }

   }

}

namespace GeneXus.Resources
{
   public static class GXResourceManager
   {
      /// <summary>
      /// This stub has a fixed table of four messages, so any other id throws KeyNotFoundException.
      /// The runtime reads its messages from localized resources.
      /// </summary>
      private static Dictionary<string, string> messages = new Dictionary<string, string>() {
         {"GXM_table_exist", "Table {0} already exists"},
         {"GXM_table_not_exist", "Table {0} does not exist"},
         {"GXM_filecrea", "Creating table {0}{1}"},
         {"GXM_fileremove", "Deleting table {0}{1}"}
      } ;

      public static string GetMessage( string id ,
                                       object[] args )
      {
         return String.Format(messages[id], args) ;
      }

   }

}
