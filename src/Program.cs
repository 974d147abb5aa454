/*
 * Runs the job named by the first argument. For reorg, it exits 1 if the check failed and 0
 * otherwise. For roleappprmloadredundancy, it exits 0. If a job throws, the message is printed and
 * the exit code is 1. Any other argument, or none, prints the usage line and exits 2.
 */
using System;
namespace Jalnora.Security.API
{
   public class Program
   {
      public static int Main( string[] args )
      {
         try
         {
            if ( args.Length > 0 && args[0] == "reorg" )
            {
               reorg objreorg ;
               objreorg = new reorg() ;
               objreorg.execute();
               objreorg.UtilsCleanup();
               return objreorg.CheckFailed ? 1 : 0 ;
            }
            if ( args.Length > 0 && args[0] == "roleappprmloadredundancy" )
            {
               new roleappprmloadredundancy().execute();
               return 0 ;
            }
         }
         catch ( Exception e )
         {
            Console.Error.WriteLine(e.Message) ;
            return 1 ;
         }
         Console.Error.WriteLine("usage: Jalnora.Security.API reorg [-nocheck] [-recordcount] | roleappprmloadredundancy") ;
         return 2 ;
      }

   }

}
