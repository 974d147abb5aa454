/* Stand-in for the GeneXus .NET runtime's reorganization runner, written from the calls of the generated
   reorganization; SQLite stands in for Informix (see GxData.cs). */
using System;
using System.Collections.Generic;
using System.Reflection;
using GeneXus.Procedure;
namespace GeneXus.Reorg
{
   public abstract class GXReorganization : GXProcedure
   {
      public bool CheckFailed ;
      public Dictionary<int, string> Messages = new Dictionary<int, string>() ;

      public GXReorganization( )
      {
         ReorgExecute.Reorganization = this ;
      }

      public bool MustRunCheck( )
      {
         return Array.IndexOf(Environment.GetCommandLineArgs(), "-nocheck") < 0 ;
      }

      public bool PrintOnlyRecordCount( )
      {
         return Array.IndexOf(Environment.GetCommandLineArgs(), "-recordcount") >= 0 ;
      }

      public void SetMsg( int block ,
                          string text )
      {
         Messages[block] = text ;
      }

      public void SetCheckError( string text )
      {
         Console.Error.WriteLine(text) ;
         CheckFailed = true ;
      }

   }

   public static class ReorgExecute
   {
      public static GXReorganization Reorganization ;
      private static SortedDictionary<int, string> blocks = new SortedDictionary<int, string>() ;

      public static void RegisterBlockForSubmit( int block ,
                                                 string method )
      {
         blocks[block] = method ;
      }

      /* Blocks always run one after another on the calling thread. */
      public static void SetOnlyOneThread( )
      {
      }

      public static void SubmitAll( )
      {
         List<KeyValuePair<int, string>> submitted = new List<KeyValuePair<int, string>>(blocks) ;
         blocks.Clear();
         foreach ( KeyValuePair<int, string> block in submitted )
         {
            Console.WriteLine(Reorganization.Messages[block.Key]) ;
            Reorganization.GetType().GetMethod(block.Value).Invoke(Reorganization, BindingFlags.DoNotWrapExceptions, null, null, null);
         }
      }

   }

}
