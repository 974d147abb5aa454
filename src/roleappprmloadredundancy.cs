/*
 * Refreshes the AppPrmName column of every gam.RoleAppPrm row from gam.AppPermission.
 * executePrivate walks all RoleAppPrm keys with cursor 1 and re-reads each row by its full key
 * with cursor 0. It then reads the name with cursor 2 using RepId, AppId and AppPrmGUID, and
 * writes it back with update cursor 3. The four cursors are defined in
 * roleappprmloadredundancy__default and bound to the arrays that initialize hands to pr_default,
 * so initialize must run before executePrivate. cleanup commits, closes connections only when the
 * instance is main, and calls ExitApp.
 */
using System;
using System.Threading;
using GeneXus.Reorg;
using GeneXus.Procedure;
using GeneXus.Application;
using GeneXus.Utils;
using GeneXus.Resources;
using GeneXus.Data;
using GeneXus.Data.ADO;
using GeneXus.Data.NTier;
using GeneXus.Data.NTier.ADO;
namespace Jalnora.Security.API
{
   public class roleappprmloadredundancy : GXProcedure
   {
      public roleappprmloadredundancy( )
      {
         context = new GxContext( ) ;
         DataStoreUtil.LoadDataStores( context);
         dsGAM = context.GetDataStore("GAM") ;
         dsDefault = context.GetDataStore("Default") ;
         IsMain = true;
         context.SetDefaultTheme("Modern");
      }

      public roleappprmloadredundancy( IGxContext context )
      {
         this.context = context;
         IsMain = false;
         dsGAM = context.GetDataStore("GAM") ;
         dsDefault = context.GetDataStore("Default") ;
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
      /// Runs the same work on a thread-pool thread with a new instance whose context takes this
      /// context's submit settings. initialize is called before queuing because executePrivate
      /// relies on pr_default.
      /// </summary>
      public void executeSubmit( )
      {
         roleappprmloadredundancy objroleappprmloadredundancy;
         objroleappprmloadredundancy = new roleappprmloadredundancy();
         objroleappprmloadredundancy.context.SetSubmitInitialConfig(context);
         objroleappprmloadredundancy.initialize();
         ThreadPool.QueueUserWorkItem( PropagateCulture(new WaitCallback( executePrivateCatch )),objroleappprmloadredundancy);
      }

      /// <summary>
      /// An exception from the background run is written to the event log and then rethrown.
      /// </summary>
      void executePrivateCatch( object stateInfo )
      {
         try
         {
            ((roleappprmloadredundancy)stateInfo).executePrivate();
         }
         catch ( Exception e )
         {
            GXUtil.SaveToEventLog( "GeneXus X Evolution 2 U5 HF", e);
            throw;
         }
      }

      void executePrivate( )
      {
         /* Using cursor ROLEAPPPRM3 */
         pr_default.execute(1);
         // The loop ends when cursor 1 reports status 101 (no more rows); the readNext at the
         // bottom of the loop advances it.
         while ( (pr_default.getStatus(1) != 101) )
         {
            A1RepId = ROLEAPPPRM3_A1RepId[0];
            A2RoleId = ROLEAPPPRM3_A2RoleId[0];
            A131AppId = ROLEAPPPRM3_A131AppId[0];
            A596AppPrmGUID = ROLEAPPPRM3_A596AppPrmGUID[0];
            A889RoleAppPrmToken = ROLEAPPPRM3_A889RoleAppPrmToken[0];
            /* Using cursor ROLEAPPPRM2 */
            pr_default.execute(0, new Object[] {A1RepId, A2RoleId, A131AppId, A596AppPrmGUID, A889RoleAppPrmToken});
            // A key that cursor 0 does not find again (status 101) is skipped, and no update is
            // issued for it.
            if ( (pr_default.getStatus(0) != 101) )
            {
               A599AppPrmName = ROLEAPPPRM2_A599AppPrmName[0];
               A596AppPrmGUID = ROLEAPPPRM2_A596AppPrmGUID[0];
               A131AppId = ROLEAPPPRM2_A131AppId[0];
               A2RoleId = ROLEAPPPRM2_A2RoleId[0];
               A1RepId = ROLEAPPPRM2_A1RepId[0];
               A889RoleAppPrmToken = ROLEAPPPRM2_A889RoleAppPrmToken[0];
               O599AppPrmName = A599AppPrmName;
               /* Using cursor ROLEAPPPRM4 */
               pr_default.execute(2, new Object[] {A1RepId, A131AppId, A596AppPrmGUID});
               // The lookup uses only RepId, AppId and AppPrmGUID, so every role holding the same
               // permission receives the same name.
               A599AppPrmName = ROLEAPPPRM4_A599AppPrmName[0];
               O599AppPrmName = A599AppPrmName;
               A599AppPrmName = O599AppPrmName;
               /* Using cursor ROLEAPPPRM5 */
               pr_default.execute(3, new Object[] {A599AppPrmName, A1RepId, A2RoleId, A131AppId, A596AppPrmGUID, A889RoleAppPrmToken});
               // The UPDATE uses the same five key values that read the row with cursor 0. Cursor
               // 3 is closed right after it, and SetUpdated then marks RoleAppPrm as changed in
               // the Default store's smart cache.
               pr_default.close(3);
               dsDefault.SmartCacheProvider.SetUpdated("RoleAppPrm") ;
            }
            // Cursor 0 is closed for each outer row whether or not it found the row, so the next
            // iteration executes it with the new key.
            pr_default.close(0);
            pr_default.readNext(1);
         }
         // All cursors are closed before cleanup commits the updates.
         pr_default.close(1);
         pr_default.close(0);
         pr_default.close(0);
         pr_default.close(2);
         this.cleanup();
      }

      public override void cleanup( )
      {
         context.CommitDataStores( "roleappprmloadredundancy",pr_default);
         CloseOpenCursors();
         if ( IsMain )
         {
            context.CloseConnections();
         }
         ExitApp();
      }

      protected void CloseOpenCursors( )
      {
      }

      /// <summary>
      /// Allocates one-element buffers for each cursor and registers them with pr_default in cursor
      /// order. Cursor 0 (ROLEAPPPRM2) gets six columns, cursor 1 (ROLEAPPPRM3) five and cursor 2
      /// (ROLEAPPPRM4) one. Update cursor 3 gets an empty list because it returns no columns.
      /// </summary>
      public override void initialize( )
      {
         scmdbuf = "";
         ROLEAPPPRM3_A1RepId = new int[1] ;
         ROLEAPPPRM3_A2RoleId = new long[1] ;
         ROLEAPPPRM3_A131AppId = new long[1] ;
         ROLEAPPPRM3_A596AppPrmGUID = new string[] {""} ;
         ROLEAPPPRM3_A889RoleAppPrmToken = new string[] {""} ;
         A596AppPrmGUID = "";
         A889RoleAppPrmToken = "";
         ROLEAPPPRM2_A599AppPrmName = new string[] {""} ;
         ROLEAPPPRM2_A596AppPrmGUID = new string[] {""} ;
         ROLEAPPPRM2_A131AppId = new long[1] ;
         ROLEAPPPRM2_A2RoleId = new long[1] ;
         ROLEAPPPRM2_A1RepId = new int[1] ;
         ROLEAPPPRM2_A889RoleAppPrmToken = new string[] {""} ;
         A599AppPrmName = "";
         O599AppPrmName = "";
         ROLEAPPPRM4_A599AppPrmName = new string[] {""} ;
         pr_default = new DataStoreProvider(context, new roleappprmloadredundancy__default(),
            new Object[][] {
                new Object[] {
               ROLEAPPPRM2_A599AppPrmName, ROLEAPPPRM2_A596AppPrmGUID, ROLEAPPPRM2_A131AppId, ROLEAPPPRM2_A2RoleId, ROLEAPPPRM2_A1RepId, ROLEAPPPRM2_A889RoleAppPrmToken
               }
               , new Object[] {
               ROLEAPPPRM3_A1RepId, ROLEAPPPRM3_A2RoleId, ROLEAPPPRM3_A131AppId, ROLEAPPPRM3_A596AppPrmGUID, ROLEAPPPRM3_A889RoleAppPrmToken
               }
               , new Object[] {
               ROLEAPPPRM4_A599AppPrmName
               }
               , new Object[] {
               }
            }
         );
         context.Gx_err = 0;
      }

      /// <summary>
      /// The A-prefixed fields hold the current row's values and are passed as parameters to
      /// cursors 0, 2 and 3.
      /// </summary>
      private int A1RepId ;
      private long A2RoleId ;
      private long A131AppId ;
      private string scmdbuf ;
      private string A596AppPrmGUID ;
      private string A889RoleAppPrmToken ;
      private string A599AppPrmName ;
      private string O599AppPrmName ;
      private IGxDataStore dsGAM ;
      private IGxDataStore dsDefault ;
      private IDataStoreProvider pr_default ;
      private int[] ROLEAPPPRM3_A1RepId ;
      private long[] ROLEAPPPRM3_A2RoleId ;
      private long[] ROLEAPPPRM3_A131AppId ;
      private string[] ROLEAPPPRM3_A596AppPrmGUID ;
      private string[] ROLEAPPPRM3_A889RoleAppPrmToken ;
      private string[] ROLEAPPPRM2_A599AppPrmName ;
      private string[] ROLEAPPPRM2_A596AppPrmGUID ;
      private long[] ROLEAPPPRM2_A131AppId ;
      private long[] ROLEAPPPRM2_A2RoleId ;
      private int[] ROLEAPPPRM2_A1RepId ;
      private string[] ROLEAPPPRM2_A889RoleAppPrmToken ;
      private string[] ROLEAPPPRM4_A599AppPrmName ;
   }

   /// <summary>
   /// Defines the four cursors by position; the index used in pr_default.execute must match the
   /// position in def, in getCursors and in getResults.
   /// </summary>
   public class roleappprmloadredundancy__default : DataStoreHelperBase, IDataStoreHelper
   {
      public ICursor[] getCursors( )
      {
         cursorDefinitions();
         return new Cursor[] {
          new ForEachCursor(def[0])
         ,new ForEachCursor(def[1])
         ,new ForEachCursor(def[2])
         ,new UpdateCursor(def[3])
       };
    }

    private static CursorDef[] def;

    private void cursorDefinitions( )
    {
      if ( def == null )
      {
       // ROLEAPPPRM2 selects one row by its full key with FOR UPDATE OF AppPrmName. ROLEAPPPRM3
       // lists all keys ordered by RepId, RoleId, AppId, AppPrmGUID and RoleAppPrmToken.
       // ROLEAPPPRM4 reads the permission name, and ROLEAPPPRM5 writes it. Each ParDef array
       // follows the order of its ? placeholders.
       def = new CursorDef[] {
           new CursorDef("ROLEAPPPRM2", "SELECT AppPrmName, AppPrmGUID, AppId, RoleId, RepId, RoleAppPrmToken FROM gam.RoleAppPrm WHERE RepId = ? AND RoleId = ? AND AppId = ? AND AppPrmGUID = ? AND RoleAppPrmToken = ?  FOR UPDATE OF AppPrmName", true, GxErrorMask.GX_NOMASK | GxErrorMask.GX_MASKLOOPLOCK, true, this, new Object[]{ new ParDef("RepId",GXType.Int32,9,0) ,new ParDef("RoleId",GXType.Int64,12,0) ,new ParDef("AppId",GXType.Int64,12,0) ,new ParDef("AppPrmGUID",GXType.NVarChar,40,0) ,new ParDef("RoleAppPrmToken",GXType.NVarChar,254,0)}, 1, GxCacheFrequency.OFF ,true,false )
          ,new CursorDef("ROLEAPPPRM3", "SELECT RepId, RoleId, AppId, AppPrmGUID, RoleAppPrmToken FROM gam.RoleAppPrm ORDER BY RepId, RoleId, AppId, AppPrmGUID, RoleAppPrmToken ", true, GxErrorMask.GX_NOMASK | GxErrorMask.GX_MASKLOOPLOCK, true, this, new Object[]{}, 1, GxCacheFrequency.OFF ,true,false )
          ,new CursorDef("ROLEAPPPRM4", "SELECT AppPrmName FROM gam.AppPermission WHERE RepId = ? AND AppId = ? AND AppPrmGUID = ? ", false, GxErrorMask.GX_NOMASK | GxErrorMask.GX_MASKLOOPLOCK, true, this, new Object[]{ new ParDef("RepId",GXType.Int32,9,0) ,new ParDef("AppId",GXType.Int64,12,0) ,new ParDef("AppPrmGUID",GXType.NVarChar,40,0)}, 1, GxCacheFrequency.OFF ,true,false )
          ,new CursorDef("ROLEAPPPRM5", "UPDATE gam.RoleAppPrm SET AppPrmName=?  WHERE RepId = ? AND RoleId = ? AND AppId = ? AND AppPrmGUID = ? AND RoleAppPrmToken = ?", GxErrorMask.GX_NOMASK | GxErrorMask.GX_MASKLOOPLOCK,new Object[]{ new ParDef("AppPrmName",GXType.NVarChar,254,0) ,new ParDef("RepId",GXType.Int32,9,0) ,new ParDef("RoleId",GXType.Int64,12,0) ,new ParDef("AppId",GXType.Int64,12,0) ,new ParDef("AppPrmGUID",GXType.NVarChar,40,0) ,new ParDef("RoleAppPrmToken",GXType.NVarChar,254,0)})
       };
      }
    }

    public void getResults( int cursor ,
                            IFieldGetter rslt ,
                            Object[] buf )
    {
       switch ( cursor )
       {
             // The getString lengths match the ParDef sizes: 254 for the name and the token, and
             // 40 for the GUID.
             case 0 :
                ((string[]) buf[0])[0] = rslt.getString(1, 254);
                ((string[]) buf[1])[0] = rslt.getString(2, 40);
                ((long[]) buf[2])[0] = rslt.getLong(3);
                ((long[]) buf[3])[0] = rslt.getLong(4);
                ((int[]) buf[4])[0] = rslt.getInt(5);
                ((string[]) buf[5])[0] = rslt.getString(6, 254);
                return;
             // Buffer order follows the column order of ROLEAPPPRM3's SELECT, which is also the
             // order of the ROLEAPPPRM3 arrays in initialize.
             case 1 :
                ((int[]) buf[0])[0] = rslt.getInt(1);
                ((long[]) buf[1])[0] = rslt.getLong(2);
                ((long[]) buf[2])[0] = rslt.getLong(3);
                ((string[]) buf[3])[0] = rslt.getString(4, 40);
                ((string[]) buf[4])[0] = rslt.getString(5, 254);
                return;
             case 2 :
                ((string[]) buf[0])[0] = rslt.getString(1, 254);
                return;
       }
    }
 }
}
