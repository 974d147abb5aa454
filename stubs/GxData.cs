/* Stand-in for the GeneXus .NET runtime's data layer, written from the calls of the generated files.
   SQLite (Microsoft.Data.Sqlite) stands in for Informix: the file named by GX_DATASOURCE is attached as
   schema gam, and the files' SQL is rewritten only where SQLite can't take it. */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;
using GeneXus.Application;
using GeneXus.Configuration;
using GeneXus.Data.ADO;
using GeneXus.Data.NTier.ADO;
namespace GeneXus.Data
{
   [Flags]
   public enum GxErrorMask
   {
      GX_NOMASK = 0,
      GX_MASKLOOPLOCK = 1,
      GX_MASKOBJEXIST = 2
   }

   public enum GXType
   {
      Int32,
      Int64,
      NVarChar
   }

   public delegate void GxErrorHandler( ) ;

   public interface IFieldGetter
   {
      string getString( int col ,
                        int length ) ;

      string getVarchar( int col ) ;

      int getInt( int col ) ;

      long getLong( int col ) ;

   }

   public interface IGxDataStore
   {
      GxConnection Db
      {
         get ;
      }

      SmartCacheProvider SmartCacheProvider
      {
         get ;
      }

   }

   public class GxDataStore : IGxDataStore
   {
      public GxConnection Db
      {
         get ;
      } = new GxConnection(Config.DataSource) ;

      public SmartCacheProvider SmartCacheProvider
      {
         get ;
      } = new SmartCacheProvider() ;

   }

   public class SmartCacheProvider
   {
      public Dictionary<string, DateTime> Updated = new Dictionary<string, DateTime>() ;

      public void SetUpdated( string table )
      {
         Updated[table] = DateTime.Now ;
      }

   }

   public static class DataStoreUtil
   {
      public static void LoadDataStores( IGxContext context )
      {
         ((GxContext) context).DataStores["Default"] = new GxDataStore() ;
         ((GxContext) context).DataStores["GAM"] = new GxDataStore() ;
      }

   }

}

namespace GeneXus.Data.ADO
{
   public class GxConnection
   {
      private string dataSource ;
      private SqliteConnection connection ;
      private SqliteTransaction transaction ;

      public GxConnection( string dataSource )
      {
         this.dataSource = dataSource ;
      }

      /* Opens on first use, with a transaction open until Commit; binds the parameters in order. */
      public SqliteCommand Command( string stmt ,
                                    Object[] parms )
      {
         if ( connection == null )
         {
            connection = new SqliteConnection("Data Source=:memory:;Pooling=False") ;
            connection.Open();
            SqliteCommand attach = connection.CreateCommand() ;
            attach.CommandText = "ATTACH DATABASE $file AS gam; CREATE TEMP VIEW SYSTABLES(TABNAME, OWNER) AS SELECT name, 'gam' FROM gam.sqlite_master WHERE type IN ('table', 'view')" ;
            attach.Parameters.AddWithValue("$file", dataSource);
            attach.ExecuteNonQuery();
         }
         if ( transaction == null )
         {
            transaction = connection.BeginTransaction() ;
         }
         int parm = 0 ;
         // This stub rewrites each statement for SQLite, which the runtime does not do, since it
         // passes generated SQL to its configured provider. Each ? becomes ?1, ?2 and so on to
         // match the names bound below, so 'a = ? AND b = ?' turns into 'a = ?1 AND b = ?2'.
         // DATETIME YEAR TO SECOND is cut to DATETIME, an owner prefix on an index's table is
         // removed, and a trailing FOR UPDATE clause is dropped.
         stmt = Regex.Replace(stmt, @"\?", m => "?" + ++parm) ;
         stmt = Regex.Replace(stmt, @"(?i)(DATETIME)\s+YEAR\s+TO\s+SECOND", "$1") ;
         stmt = Regex.Replace(stmt, @"(?i)^(\s*CREATE\s+INDEX\s+\S+\s+ON\s+)\w+\.", "$1") ;
         stmt = Regex.Replace(stmt, @"(?i)\s+FOR\s+UPDATE(\s+OF\s+[\w\s,]*)?$", "") ;
         SqliteCommand cmd = connection.CreateCommand() ;
         cmd.Transaction = transaction ;
         cmd.CommandText = stmt ;
         for ( int i = 0 ; i < parms.Length ; i++ )
         {
            cmd.Parameters.AddWithValue("?" + (i + 1), parms[i]);
         }
         return cmd ;
      }

      public void Commit( )
      {
         if ( transaction != null )
         {
            transaction.Commit();
            transaction = null ;
         }
      }

      /* What is not committed is rolled back. */
      public void Close( )
      {
         if ( connection != null )
         {
            connection.Dispose();
            connection = null ;
            transaction = null ;
         }
      }

   }

   public class GxCommand
   {
      private SqliteCommand cmd ;
      public GxErrorMask ErrorMask ;

      public GxCommand( GxConnection db ,
                        string stmt ,
                        IGxDataStore ds ,
                        int handle ,
                        bool hold ,
                        bool cached ,
                        GxErrorHandler errorHandler )
      {
         cmd = db.Command(stmt, new Object[] {}) ;
      }

      public void ExecuteStmt( )
      {
         try
         {
            cmd.ExecuteNonQuery();
         }
         catch ( SqliteException e ) when ( (ErrorMask & GxErrorMask.GX_MASKOBJEXIST) != 0 && (e.Message.Contains("no such") || e.Message.Contains("already exists")) )
         {
         }
      }

      public void Drop( )
      {
         cmd.Dispose();
      }

   }

}

namespace GeneXus.Data.NTier
{
   public enum GxCacheFrequency
   {
      OFF
   }

   public class ParDef
   {
      public ParDef( string name ,
                     GXType type ,
                     int length ,
                     int decimals )
      {
      }

   }

   public class CursorDef
   {
      public string Stmt ;

      public CursorDef( string name ,
                        string stmt ,
                        bool hold ,
                        GxErrorMask errMask ,
                        bool xcursor ,
                        IDataStoreHelper parent ,
                        Object[] parmBinds ,
                        int blockSize ,
                        GxCacheFrequency cacheFrequency ,
                        bool cached ,
                        bool hasNested )
      {
         Stmt = stmt ;
      }

      public CursorDef( string name ,
                        string stmt ,
                        GxErrorMask errMask ,
                        Object[] parmBinds )
      {
         Stmt = stmt ;
      }

   }

   public interface ICursor
   {
   }

   public interface IDataStoreHelper
   {
      ICursor[] getCursors( ) ;

      void getResults( int cursor ,
                       IFieldGetter rslt ,
                       Object[] buf ) ;

   }

   public abstract class DataStoreHelperBase
   {
   }

   public interface IDataStoreProvider
   {
      void execute( int cursor ) ;

      void execute( int cursor ,
                    Object[] parms ) ;

      int getStatus( int cursor ) ;

      void readNext( int cursor ) ;

      void close( int cursor ) ;

   }

   public class DataStoreProvider : IDataStoreProvider
   {
      private IGxContext context ;
      private IDataStoreHelper helper ;
      private Object[][] buffers ;
      private ICursor[] cursors ;
      private int[] status ;

      public DataStoreProvider( IGxContext context ,
                                IDataStoreHelper helper ,
                                Object[][] buffers )
      {
         this.context = context ;
         this.helper = helper ;
         this.buffers = buffers ;
         cursors = helper.getCursors() ;
         status = new int[cursors.Length] ;
      }

      public void execute( int cursor )
      {
         execute(cursor, new Object[] {});
      }

      public void execute( int cursor ,
                           Object[] parms )
      {
         ((Cursor) cursors[cursor]).execute(context.GetDataStore("Default").Db, parms);
         if ( cursors[cursor] is ForEachCursor )
         {
            readNext(cursor);
         }
      }

      public int getStatus( int cursor )
      {
         return status[cursor] ;
      }

      /* Status 0 with the row in the cursor's buffers, 101 when there is no row. */
      public void readNext( int cursor )
      {
         ForEachCursor forEach = (ForEachCursor) cursors[cursor] ;
         status[cursor] = forEach.readNext() ? 0 : 101 ;
         if ( status[cursor] == 0 )
         {
            helper.getResults(cursor, forEach, buffers[cursor]);
         }
      }

      public void close( int cursor )
      {
         (cursors[cursor] as ForEachCursor)?.close();
      }

   }

}

namespace GeneXus.Data.NTier.ADO
{
   public abstract class Cursor : ICursor
   {
      protected CursorDef def ;

      public Cursor( CursorDef def )
      {
         this.def = def ;
      }

      public abstract void execute( GxConnection db ,
                                    Object[] parms ) ;

   }

   public class UpdateCursor : Cursor
   {
      public UpdateCursor( CursorDef def ) : base(def)
      {
      }

      public override void execute( GxConnection db ,
                                    Object[] parms )
      {
         using ( SqliteCommand cmd = db.Command(def.Stmt, parms) )
         {
            cmd.ExecuteNonQuery();
         }
      }

   }

   /* Gives the values of the current row as stored: strings unpadded ("" for NULL), numbers 0 for NULL. */
   public class ForEachCursor : Cursor, IFieldGetter
   {
      private SqliteCommand cmd ;
      private SqliteDataReader reader ;

      public ForEachCursor( CursorDef def ) : base(def)
      {
      }

      public override void execute( GxConnection db ,
                                    Object[] parms )
      {
         close();
         cmd = db.Command(def.Stmt, parms) ;
         reader = cmd.ExecuteReader() ;
      }

      public bool readNext( )
      {
         return reader.Read() ;
      }

      public void close( )
      {
         if ( reader != null )
         {
            reader.Dispose();
            cmd.Dispose();
            reader = null ;
         }
      }

      public string getString( int col ,
                               int length )
      {
         return getVarchar(col) ;
      }

      public string getVarchar( int col )
      {
         return reader.IsDBNull(col - 1) ? "" : reader.GetString(col - 1) ;
      }

      public int getInt( int col )
      {
         return (int) getLong(col) ;
      }

      public long getLong( int col )
      {
         return reader.IsDBNull(col - 1) ? 0 : reader.GetInt64(col - 1) ;
      }

   }

}
