/*
 * Shows an unhandled dispatcher exception it receives in a message box titled Error, using the
 * exception's message, and marks it handled so the application keeps running.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows;

namespace Brilelix
{
   [SuppressMessage("Microsoft.Performance", "CA1812:AvoidUninstantiatedInternalClasses")]
   public partial class App
   {
      public App()
      {
         System.Threading.Thread.Sleep(1000);
      }

      private void OnDispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
      {
         MessageBox.Show(e.Exception.Message, "Error");
         e.Handled = true;
      }
   }
}
