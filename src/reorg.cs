/*
 * Runs a one-time schema change on the Default data store: it creates gam.EventSuscriptionProp,
 * creates gam.EventSuscription with an index, and removes gam.RepositoryEvents. execute calls
 * initialize, which builds pr_default over the SYSTABLES lookup cursor in reorg__default. It then
 * calls executePrivate, which runs PreviousCheck and, only if that passes, ExecuteReorganization.
 * PreviousCheck uses tableexist to require that the two new tables are absent and RepositoryEvents
 * is present, whenever the base class asks for the check. ExecuteReorganization registers the
 * three DDL methods as numbered blocks, attaches a message to each block and submits them.
 */
using System;
using GeneXus.Reorg;
using GeneXus.Configuration;
using GeneXus.Application;
using GeneXus.Utils;
using GeneXus.Procedure;
using GeneXus.Data;
using System.Data.Common;
using System.Security;
using GeneXus.Data.ADO;
using GeneXus.Data.NTier;
using GeneXus.Data.NTier.ADO;
using System.Xml.Serialization;
using GeneXus.Resources;
namespace Jalnora.Security.API
{
	/// <summary>
	/// The strings registered in ExecuteOnlyTablesReorganization match the public method names
	/// CreateEventSuscriptionProp, CreateEventSuscription and DeleteRepositoryEvents, so a method
	/// and its string should be renamed together.
	/// </summary>
	public class reorg : GeneXus.Reorg.GXReorganization
	{
		protected short ErrCode;
		protected String sSchemaVar ;
		protected String sTableName ;
		protected String sMySchemaName ;
		protected String scmdbuf ;
		protected bool ntablename ;
		protected bool nschemaname ;
		protected String tablename ;
		protected String schemaname ;
		protected IGxDataStore dsGAM ;
		protected IGxDataStore dsDefault ;
		/// <summary>
		/// Holds the DDL command being run; each statement creates a new command, executes it and
		/// drops it before the next statement replaces this field.
		/// </summary>
		protected GxCommand RGZ;
		protected IDataStoreProvider pr_default ;
		/// <summary>
		/// Single-element buffers for the SYSTABLES lookup; getResults writes TABNAME into
		/// P00012_Atablename and OWNER into P00012_Aschemaname.
		/// </summary>
		protected String[] P00012_Atablename ;
		protected bool[] P00012_ntablename ;
		protected String[] P00012_Aschemaname ;
		protected bool[] P00012_nschemaname ;

		/// <summary>
		/// Standalone entry: creates its own context, loads the configured data stores and marks
		/// the instance as main.
		/// </summary>
		public reorg( )
		{
			context = new GxContext( ) ;
			DataStoreUtil.LoadDataStores( context);
			dsGAM = context.GetDataStore("GAM") ;
			dsDefault = context.GetDataStore("Default") ;
			IsMain = true;
			context.SetDefaultTheme("Modern");
		}

		/// <summary>
		/// Runs inside a caller's context: IsMain is false, and the GAM and Default stores are
		/// taken from that context without calling LoadDataStores.
		/// </summary>
		public reorg( IGxContext context )
		{
			this.context = context;
			IsMain = false;
			dsGAM = context.GetDataStore("GAM") ;
			dsDefault = context.GetDataStore("Default") ;
		}

		public void release( )
		{
		}

		/// <summary>
		/// initialize must run first, because PreviousCheck's table lookups go through pr_default,
		/// and initialize is what creates it.
		/// </summary>
		public void execute( )
		{
			initialize();
			executePrivate();
		}

		void executePrivate( )
		{
			// When PreviousCheck returns false, no DDL block is registered; the reason has already
			// been recorded with SetCheckError.
			if ( PreviousCheck( ) )
			{
				ExecuteReorganization( ) ;
			}
		}

		protected void FirstActions( )
		{
         }

      /// <summary>
      /// Creates gam.EventSuscriptionProp with a four-column primary key. If the first CREATE
      /// throws, the code tries to remove whatever holds that name, first as a table, then as a
      /// view, then as a function. The function drop adds GX_MASKOBJEXIST to its mask, and its
      /// failure is swallowed. The CREATE is then issued again, and a failure of that second CREATE
      /// propagates to the caller.
      /// </summary>
      public void CreateEventSuscriptionProp()
      {
         String sStmt;
         try
         {
            sStmt = " CREATE TABLE gam.EventSuscriptionProp (RepId INT NOT NULL , EveSusId CHAR(40) NOT NULL , EveSusPropId CHAR(60) NOT NULL , EveSusPropToken CHAR(40) NOT NULL , EveSusPropValue lvarchar(400) , PRIMARY KEY(RepId, EveSusId, EveSusPropId, EveSusPropToken))  ";
            RGZ = new GxCommand(dsDefault.Db, sStmt, dsDefault, 0, true, false, null);
            RGZ.ErrorMask = GxErrorMask.GX_NOMASK | GxErrorMask.GX_MASKLOOPLOCK;
            RGZ.ExecuteStmt();
            RGZ.Drop();
         }
         catch
         {
            // Each fallback drop runs only if the previous drop threw, so at most one of the
            // table, view or function drops succeeds.
            try
            {
               sStmt = " DROP TABLE gam.EventSuscriptionProp ";
               RGZ = new GxCommand(dsDefault.Db, sStmt, dsDefault, 0, true, false, null);
               RGZ.ErrorMask = GxErrorMask.GX_NOMASK | GxErrorMask.GX_MASKLOOPLOCK;
               RGZ.ExecuteStmt();
               RGZ.Drop();
            }
            catch
            {
               try
               {
                  sStmt = " DROP VIEW gam.EventSuscriptionProp ";
                  RGZ = new GxCommand(dsDefault.Db, sStmt, dsDefault, 0, true, false, null);
                  RGZ.ErrorMask = GxErrorMask.GX_NOMASK | GxErrorMask.GX_MASKLOOPLOCK;
                  RGZ.ExecuteStmt();
                  RGZ.Drop();
               }
               catch
               {
                  try
                  {
                     sStmt = " DROP FUNCTION gam.EventSuscriptionProp ";
                     RGZ = new GxCommand(dsDefault.Db, sStmt, dsDefault, 0, true, false, null);
                     RGZ.ErrorMask = GxErrorMask.GX_MASKOBJEXIST | GxErrorMask.GX_MASKLOOPLOCK;
                     RGZ.ExecuteStmt();
                     RGZ.Drop();
                  }
                  catch
                  {
                  }
               }
            }
            sStmt = " CREATE TABLE gam.EventSuscriptionProp (RepId INT NOT NULL , EveSusId CHAR(40) NOT NULL , EveSusPropId CHAR(60) NOT NULL , EveSusPropToken CHAR(40) NOT NULL , EveSusPropValue lvarchar(400) , PRIMARY KEY(RepId, EveSusId, EveSusPropId, EveSusPropToken))  ";
            RGZ = new GxCommand(dsDefault.Db, sStmt, dsDefault, 0, true, false, null);
            RGZ.ErrorMask = GxErrorMask.GX_NOMASK | GxErrorMask.GX_MASKLOOPLOCK;
            RGZ.ExecuteStmt();
            RGZ.Drop();
         }
      }

      /// <summary>
      /// Uses the same create, drop-and-retry pattern as CreateEventSuscriptionProp for
      /// gam.EventSuscription, keyed on RepId and EveSusId, and follows it with a separate step for
      /// the UEVENTSUSCRIPTION index.
      /// </summary>
      public void CreateEventSuscription()
      {
         String sStmt;
         try
         {
            sStmt = " CREATE TABLE gam.EventSuscription (RepId INT NOT NULL , EveSusId CHAR(40) NOT NULL , EveSusDsc CHAR(254) NOT NULL , EveSusStatus CHAR(1) NOT NULL , EveSusEntity CHAR(60) NOT NULL , EveSusAction CHAR(20) NOT NULL , EveSusClassName CHAR(60) NOT NULL , EveSusCreDate DateTime Year to Second , EveSusCreUser varchar(250,60) , EveSusUpdDate DateTime Year to Second , EveSusUpdUser varchar(250,60) , EveSusFileName CHAR(254) NOT NULL , EveSusMethodName CHAR(60) NOT NULL , PRIMARY KEY(RepId, EveSusId))  ";
            RGZ = new GxCommand(dsDefault.Db, sStmt, dsDefault, 0, true, false, null);
            RGZ.ErrorMask = GxErrorMask.GX_NOMASK | GxErrorMask.GX_MASKLOOPLOCK;
            RGZ.ExecuteStmt();
            RGZ.Drop();
         }
         catch
         {
            try
            {
               sStmt = " DROP TABLE gam.EventSuscription ";
               RGZ = new GxCommand(dsDefault.Db, sStmt, dsDefault, 0, true, false, null);
               RGZ.ErrorMask = GxErrorMask.GX_NOMASK | GxErrorMask.GX_MASKLOOPLOCK;
               RGZ.ExecuteStmt();
               RGZ.Drop();
            }
            catch
            {
               try
               {
                  sStmt = " DROP VIEW gam.EventSuscription ";
                  RGZ = new GxCommand(dsDefault.Db, sStmt, dsDefault, 0, true, false, null);
                  RGZ.ErrorMask = GxErrorMask.GX_NOMASK | GxErrorMask.GX_MASKLOOPLOCK;
                  RGZ.ExecuteStmt();
                  RGZ.Drop();
               }
               catch
               {
                  try
                  {
                     sStmt = " DROP FUNCTION gam.EventSuscription ";
                     RGZ = new GxCommand(dsDefault.Db, sStmt, dsDefault, 0, true, false, null);
                     RGZ.ErrorMask = GxErrorMask.GX_MASKOBJEXIST | GxErrorMask.GX_MASKLOOPLOCK;
                     RGZ.ExecuteStmt();
                     RGZ.Drop();
                  }
                  catch
                  {
                  }
               }
            }
            sStmt = " CREATE TABLE gam.EventSuscription (RepId INT NOT NULL , EveSusId CHAR(40) NOT NULL , EveSusDsc CHAR(254) NOT NULL , EveSusStatus CHAR(1) NOT NULL , EveSusEntity CHAR(60) NOT NULL , EveSusAction CHAR(20) NOT NULL , EveSusClassName CHAR(60) NOT NULL , EveSusCreDate DateTime Year to Second , EveSusCreUser varchar(250,60) , EveSusUpdDate DateTime Year to Second , EveSusUpdUser varchar(250,60) , EveSusFileName CHAR(254) NOT NULL , EveSusMethodName CHAR(60) NOT NULL , PRIMARY KEY(RepId, EveSusId))  ";
            RGZ = new GxCommand(dsDefault.Db, sStmt, dsDefault, 0, true, false, null);
            RGZ.ErrorMask = GxErrorMask.GX_NOMASK | GxErrorMask.GX_MASKLOOPLOCK;
            RGZ.ExecuteStmt();
            RGZ.Drop();
         }
         // The index step runs whether the table was created on the first or the second attempt.
         // If CREATE INDEX throws, the index is dropped with GX_MASKOBJEXIST in the mask and then
         // created again; exceptions from that drop or re-create are not caught here.
         try
         {
            sStmt = " CREATE INDEX gam.UEVENTSUSCRIPTION ON gam.EventSuscription (RepId ,EveSusEntity ,EveSusAction ,EveSusClassName ,EveSusMethodName ) ";
            RGZ = new GxCommand(dsDefault.Db, sStmt, dsDefault, 0, true, false, null);
            RGZ.ErrorMask = GxErrorMask.GX_NOMASK | GxErrorMask.GX_MASKLOOPLOCK;
            RGZ.ExecuteStmt();
            RGZ.Drop();
         }
         catch
         {
            sStmt = " DROP INDEX gam.UEVENTSUSCRIPTION ";
            RGZ = new GxCommand(dsDefault.Db, sStmt, dsDefault, 0, true, false, null);
            RGZ.ErrorMask = GxErrorMask.GX_MASKOBJEXIST | GxErrorMask.GX_MASKLOOPLOCK;
            RGZ.ExecuteStmt();
            RGZ.Drop();
            sStmt = " CREATE INDEX gam.UEVENTSUSCRIPTION ON gam.EventSuscription (RepId ,EveSusEntity ,EveSusAction ,EveSusClassName ,EveSusMethodName ) ";
            RGZ = new GxCommand(dsDefault.Db, sStmt, dsDefault, 0, true, false, null);
            RGZ.ErrorMask = GxErrorMask.GX_NOMASK | GxErrorMask.GX_MASKLOOPLOCK;
            RGZ.ExecuteStmt();
            RGZ.Drop();
         }
      }

      /// <summary>
      /// Removes gam.RepositoryEvents by trying DROP TABLE, then DROP VIEW, then DROP FUNCTION,
      /// each only if the previous one threw. Every statement sits inside a try whose catch is the
      /// next attempt or empty, so this method does not throw.
      /// </summary>
      public void DeleteRepositoryEvents()
      {
         String sStmt;
         try
         {
            sStmt = " DROP TABLE gam.RepositoryEvents ";
            RGZ = new GxCommand(dsDefault.Db, sStmt, dsDefault, 0, true, false, null);
            RGZ.ErrorMask = GxErrorMask.GX_NOMASK | GxErrorMask.GX_MASKLOOPLOCK;
            RGZ.ExecuteStmt();
            RGZ.Drop();
         }
         catch
         {
            try
            {
               sStmt = " DROP VIEW gam.RepositoryEvents ";
               RGZ = new GxCommand(dsDefault.Db, sStmt, dsDefault, 0, true, false, null);
               RGZ.ErrorMask = GxErrorMask.GX_NOMASK | GxErrorMask.GX_MASKLOOPLOCK;
               RGZ.ExecuteStmt();
               RGZ.Drop();
            }
            catch
            {
               try
               {
                  sStmt = " DROP FUNCTION gam.RepositoryEvents ";
                  RGZ = new GxCommand(dsDefault.Db, sStmt, dsDefault, 0, true, false, null);
                  RGZ.ErrorMask = GxErrorMask.GX_MASKOBJEXIST | GxErrorMask.GX_MASKLOOPLOCK;
                  RGZ.ExecuteStmt();
                  RGZ.Drop();
               }
               catch
               {
               }
            }
         }
      }

		protected void TablesCount( )
		{
         }

		/// <summary>
		/// Returns true without querying when MustRunCheck is false. Otherwise it checks, in this
		/// order, that EventSuscriptionProp is absent, that EventSuscription is absent and that
		/// RepositoryEvents exists, all in schema gam. The first failed condition sets its message
		/// and returns false, so the tables after it are not checked.
		/// </summary>
		protected bool PreviousCheck( )
		{
			if(!MustRunCheck())
			{
				return true;
			}
			sSchemaVar = "gam";
			if ( tableexist("EventSuscriptionProp", sSchemaVar) )
			{
				SetCheckError(GXResourceManager.GetMessage("GXM_table_exist", new   object[]  {"EventSuscriptionProp"}));
				return false;
			}
			if ( tableexist("EventSuscription", sSchemaVar) )
			{
				SetCheckError(GXResourceManager.GetMessage("GXM_table_exist", new   object[]  {"EventSuscription"}));
				return false;
			}
			if ( ! tableexist("RepositoryEvents", sSchemaVar) )
			{
				SetCheckError(GXResourceManager.GetMessage("GXM_table_not_exist", new   object[]  {"RepositoryEvents"}));
				return false;
			}
			return true;
	}

	/// <summary>
	/// Executes cursor 0 with the table and schema names and returns true if at least one row comes
	/// back; status 101 marks the end of rows. Each row read is copied into the tablename and
	/// schemaname fields, so after a match they hold the last row.
	/// </summary>
	bool tableexist( String sTableName ,
                     String sMySchemaName )
	{
		bool returnValue;
		returnValue = false;
		pr_default.execute(0, new Object[] {sTableName, sMySchemaName});
		while ( (pr_default.getStatus(0) != 101) )
		{
			tablename = P00012_Atablename[0] ;
			ntablename = P00012_ntablename[0] ;
			schemaname = P00012_Aschemaname[0] ;
			nschemaname = P00012_nschemaname[0] ;
			returnValue = true;
			pr_default.readNext(0);
		}
		// The cursor is closed whether or not a row was found, before the next check executes
		// cursor 0 again.
		pr_default.close(0);
		return returnValue ;
	}

		/// <summary>
		/// These block numbers are the same keys SetPrecedencetables uses for its messages: 1 and 2
		/// create tables, and 3 drops RepositoryEvents.
		/// </summary>
		void ExecuteOnlyTablesReorganization( )
		{
			ReorgExecute.RegisterBlockForSubmit(1, "CreateEventSuscriptionProp") ;
			ReorgExecute.RegisterBlockForSubmit(2, "CreateEventSuscription") ;
			ReorgExecute.RegisterBlockForSubmit(3, "DeleteRepositoryEvents") ;
		}

		void ExecuteOnlyRisReorganization( )
		{
         }

		void ExecuteTablesReorganization( )
		{
			ExecuteOnlyTablesReorganization( );
			ExecuteOnlyRisReorganization( );
			// Single-thread mode is requested before SubmitAll runs the registered blocks.
			ReorgExecute.SetOnlyOneThread();
			ReorgExecute.SubmitAll() ;
		}

		void SetPrecedence( )
		{
			SetPrecedencetables() ;
			SetPrecedenceris() ;
		}

		void SetPrecedencetables( )
		{
			SetMsg(1, GXResourceManager.GetMessage("GXM_filecrea", new   object[]  {"EventSuscriptionProp", ""}))  ;
			SetMsg(2, GXResourceManager.GetMessage("GXM_filecrea", new   object[]  {"EventSuscription", ""}))  ;
			SetMsg(3, GXResourceManager.GetMessage("GXM_fileremove", new   object[]  {"RepositoryEvents", ""}))  ;
		}

		void SetPrecedenceris( )
		{
		}

		/// <summary>
		/// Does nothing when ErrCode is nonzero. When PrintOnlyRecordCount returns true, only
		/// TablesCount runs, which has an empty body here, and no DDL is submitted.
		/// </summary>
		protected void ExecuteReorganization( )
		{
			if ( ErrCode == 0)
			{
				TablesCount( );
				if ( ! PrintOnlyRecordCount() )
				{
					FirstActions();
					SetPrecedence() ;
					ExecuteTablesReorganization() ;
				}
			}
		}

      public void UtilsCleanup( )
      {
         this.cleanup();
      }

      /// <summary>
      /// Commits pending work through pr_default; unlike roleappprmloadredundancy.cleanup, it
      /// neither closes connections nor calls ExitApp.
      /// </summary>
      public override void cleanup( )
		{
         context.CommitDataStores( "", pr_default);
			CloseOpenCursors();
		}

		protected void CloseOpenCursors( )
		{
		}

		/// <summary>
		/// Resets the lookup fields and builds pr_default. Its single inner array binds cursor 0's
		/// two output columns to P00012_Atablename and P00012_Aschemaname, in the order that
		/// getResults fills buf[0] and buf[1].
		/// </summary>
		public override void initialize( )
		{
			sSchemaVar = "" ;
			sTableName = "" ;
			sMySchemaName = "" ;
			tablename = "" ;
			ntablename = false ;
			schemaname = "" ;
			nschemaname = false ;
			scmdbuf = "" ;
			P00012_Atablename = new String[] {""} ;
			P00012_ntablename = new bool[] {false} ;
			P00012_Aschemaname = new String[] {""} ;
			P00012_nschemaname = new bool[] {false} ;
			pr_default = new DataStoreProvider(context, new reorg__default(),
				new Object[][] {
					new Object[] {
					P00012_Atablename, P00012_Aschemaname
					}
					}
				);
		}
	}

	/// <summary>
	/// Supplies the one read cursor that tableexist uses.
	/// </summary>
	public class reorg__default : DataStoreHelperBase, IDataStoreHelper
	{
		public ICursor[] getCursors( )
		{
			cursorDefinitions();
			return new Cursor[] {
			 new ForEachCursor(def[0])
			};
		}

		/// <summary>
		/// Static, so the definitions are built on the first getCursors call and shared by every
		/// instance afterwards.
		/// </summary>
		private static CursorDef[] def;

		private void cursorDefinitions( )
		{
			if ( def == null )
			{
				Object[] prmP00012;
				prmP00012 = new Object[] {
				new ParDef("sTableName",GXType.NVarChar,255,0) ,
				new ParDef("sMySchemaName",GXType.NVarChar,255,0)
				} ;
				// P00012 matches SYSTABLES rows on TABNAME and OWNER, upper-casing both sides, so
				// "eventsuscription" and "EVENTSUSCRIPTION" find the same row. The two ParDefs
				// bind the ? placeholders in order: table first, then schema.
				def = new CursorDef[] {
					new CursorDef("P00012", "SELECT TABNAME, OWNER FROM SYSTABLES WHERE (UPPER(TABNAME) = UPPER(?)) AND (UPPER(OWNER) = UPPER(?)) ", false, GxErrorMask.GX_NOMASK | GxErrorMask.GX_MASKLOOPLOCK, true, this,prmP00012, 100, GxCacheFrequency.OFF ,true,false )
				 };
			}
		}

		public void getResults( int cursor ,
                              IFieldGetter rslt ,
                              Object[] buf )
		{
			switch ( cursor )
			{
				// Column 1 (TABNAME) goes to buffer 0 and column 2 (OWNER) to buffer 1, matching
				// the array order given in reorg.initialize.
				case 0 :
               ((String[]) buf[0])[0] = rslt.getVarchar(1);
					((String[]) buf[1])[0] = rslt.getVarchar(2);
					return;
			}
		}
	}

}
