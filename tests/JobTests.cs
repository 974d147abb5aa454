/*
 * Runs both jobs end to end against temporary SQLite files. Each test builds a database, points
 * GX_DATASOURCE at it, calls Program.Main with console output captured, then reads the file back
 * over its own connection. Reorganization tests check the objects created and dropped and the
 * check's messages, while load tests check every RoleAppPrm row. Each file made is recorded and
 * deleted when xUnit disposes the instance after each test.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using GeneXus.Application;
using GeneXus.Data;
using Microsoft.Data.Sqlite;
using Xunit;
namespace Jalnora.Security.API
{
   /* One class: its tests run one after another, since GX_DATASOURCE is process-wide. */
   public class JobTests : IDisposable
   {
      private List<string> files = new List<string>() ;
      /// <summary>
      /// Each name starts stale in its own way: 'old', empty, NULL, or another permission's 'Read'.
      /// Loaded therefore holds only if every row gets the AppPermission name of its GUID (g-read
      /// gives Read, g-write gives Write) with role and type kept.
      /// </summary>
      const string Tables = "CREATE TABLE AppPermission (RepId INT, AppId BIGINT, AppPrmGUID CHAR(40), AppPrmName CHAR(254)); CREATE TABLE RoleAppPrm (RepId INT, RoleId BIGINT, AppId BIGINT, AppPrmGUID CHAR(40), RoleAppPrmToken CHAR(254), AppPrmName CHAR(254), RoleAppPrmType CHAR(1)); INSERT INTO AppPermission VALUES (1, 7, 'g-read', 'Read'), (1, 7, 'g-write', 'Write'); INSERT INTO RoleAppPrm VALUES (1, 10, 7, 'g-read', 't1', 'old', 'A'), (1, 10, 7, 'g-write', 't2', '', 'A'), (1, 20, 7, 'g-read', 't3', NULL, 'D'), (1, 20, 7, 'g-write', 't4', 'Read', 'A')" ;
      const string Loaded = "10 g-read Read A,10 g-write Write A,20 g-read Read D,20 g-write Write A" ;
      /// <summary>
      /// A NULL name makes the whole row's text NULL, which group_concat skips, so a row left NULL
      /// drops out of the string instead of showing blank.
      /// </summary>
      const string RoleAppPrmRows = "SELECT group_concat(RoleId || ' ' || AppPrmGUID || ' ' || AppPrmName || ' ' || RoleAppPrmType, ',') FROM (SELECT * FROM RoleAppPrm ORDER BY RoleId, AppPrmGUID)" ;
      /// <summary>
      /// Lists every schema object, indexes included, except SQLite's internal sqlite-prefixed
      /// ones.
      /// </summary>
      const string Objects = "SELECT group_concat(name, ',') FROM (SELECT name FROM sqlite_master WHERE name NOT LIKE 'sqlite%' ORDER BY name)" ;

      public void Dispose( )
      {
         files.ForEach(File.Delete);
      }

      string NewDatabase( string sql )
      {
         string file = Path.GetTempFileName() ;
         files.Add(file);
         Query(file, sql);
         // Set before the job runs, since each GxDataStore reads the variable when it is
         // constructed.
         Environment.SetEnvironmentVariable("GX_DATASOURCE", file);
         return file ;
      }

      static string Query( string file ,
                           string sql )
      {
         using ( SqliteConnection connection = new SqliteConnection("Data Source=" + file + ";Pooling=False") )
         {
            connection.Open();
            SqliteCommand cmd = connection.CreateCommand() ;
            cmd.CommandText = sql ;
            // Setup SQL with no result gives null, which Convert.ToString turns into an empty
            // string.
            return Convert.ToString(cmd.ExecuteScalar()) ;
         }
      }

      static int Run( string command ,
                      TextWriter output )
      {
         TextWriter standardOutput = Console.Out ;
         TextWriter standardError = Console.Error ;
         Console.SetOut(output);
         Console.SetError(output);
         try
         {
            // Only the command reaches Main; the reorg options -nocheck and -recordcount are read
            // from the test process's own command line.
            return Program.Main(new string[] {command}) ;
         }
         finally
         {
            Console.SetOut(standardOutput);
            Console.SetError(standardError);
         }
      }

      [Fact]
      public void ReorgCreatesEventSuscriptionTablesAndDropsRepositoryEvents( )
      {
         string file = NewDatabase("CREATE TABLE RepositoryEvents (RepId INT)") ;
         StringWriter output = new StringWriter() ;
         Assert.Equal(0, Run("reorg", output));
         Assert.Equal("Creating table EventSuscriptionProp\nCreating table EventSuscription\nDeleting table RepositoryEvents\n", output.ToString());
         Assert.Equal("EventSuscription,EventSuscriptionProp,UEVENTSUSCRIPTION", Query(file, Objects));
         Assert.Equal("5 13", Query(file, "SELECT (SELECT count(*) FROM pragma_table_info('EventSuscriptionProp')) || ' ' || (SELECT count(*) FROM pragma_table_info('EventSuscription'))"));
      }

      [Fact]
      public void ReorgCheckFailsAndChangesNothing( )
      {
         string file = NewDatabase("CREATE TABLE RepositoryEvents (RepId INT); CREATE TABLE EventSuscriptionProp (RepId INT)") ;
         StringWriter error = new StringWriter() ;
         // EventSuscriptionProp already exists, so the check fails, nothing is created or dropped,
         // and its message goes to the shared writer.
         Assert.Equal(1, Run("reorg", error));
         Assert.Equal("EventSuscriptionProp,RepositoryEvents", Query(file, Objects));
         file = NewDatabase("CREATE TABLE AppPermission (RepId INT)") ;
         Assert.Equal(1, Run("reorg", error));
         Assert.Equal("AppPermission", Query(file, Objects));
         Assert.Equal("Table EventSuscriptionProp already exists\nTable RepositoryEvents does not exist\n", error.ToString());
      }

      [Fact]
      public void LoadRedundancyCopiesEachPermissionName( )
      {
         string file = NewDatabase(Tables) ;
         Assert.Equal(0, Run("roleappprmloadredundancy", new StringWriter()));
         Assert.Equal(Loaded, Query(file, RoleAppPrmRows));
      }

      [Fact]
      public void LoadRedundancySubmittedRunsOnThePool( )
      {
         string file = NewDatabase(Tables) ;
         // LoadDataStores supplies the Default store that DataStoreProvider runs its cursors on.
         IGxContext context = new GxContext() ;
         DataStoreUtil.LoadDataStores(context);
         new roleappprmloadredundancy(context).executeSubmit();
         Stopwatch watch = Stopwatch.StartNew() ;
         // executeSubmit returns before the pooled job finishes, so the file is polled every 100
         // ms for up to 30 seconds. The assertion after the loop then shows the last rows on
         // timeout.
         while ( Query(file, RoleAppPrmRows) != Loaded && watch.Elapsed.TotalSeconds < 30 )
         {
            Thread.Sleep(100);
         }
         Assert.Equal(Loaded, Query(file, RoleAppPrmRows));
      }

      [Fact]
      public void StartRejectsOtherCommandsAndReportsAFailingJob( )
      {
         StringWriter error = new StringWriter() ;
         Assert.Equal(2, Program.Main(new string[] {}));
         Assert.Equal(2, Run("reorganize", error));
         NewDatabase("CREATE TABLE AppPermission (RepId INT)");
         // RoleAppPrm is missing, so SQLite throws; Main prints the message and returns 1.
         Assert.Equal(1, Run("roleappprmloadredundancy", error));
         Assert.Contains("no such table: gam.RoleAppPrm", error.ToString());
      }

   }

}
