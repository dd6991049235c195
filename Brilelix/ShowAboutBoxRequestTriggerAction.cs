/*
 * Shows a modal version-information dialog owned by the main window, with the logo read from the
 * BrilelixLogo.png resource and details of three assemblies: this executable, the one holding the
 * view models and the one holding the dialog. The bitmap is frozen after EndInit, which makes it
 * read-only and usable across threads.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using System.Windows;
using System.Windows.Media.Imaging;
using Dorvonia.Windows;
using Dorvonia.Windows.Interactivity;
using Brilelix.Core.ViewModels;

namespace Brilelix
{
   [SuppressMessage("Microsoft.Performance", "CA1812:AvoidUninstantiatedInternalClasses")]
   public class ShowAboutBoxRequestTriggerAction : InteractionRequestTriggerAction
   {
      protected override void Invoke(InteractionRequestedEventArgs e)
      {
         var dialog = new VersionInformation
         {
            Owner = Application.Current.MainWindow,
         };

         var bitmapImage = new BitmapImage();
         bitmapImage.BeginInit();
         // GetResourceStream returns null for a missing resource, and .Stream would then throw.
         bitmapImage.StreamSource = Application.GetResourceStream(new Uri("BrilelixLogo.png", UriKind.Relative)).Stream;
         bitmapImage.EndInit();
         bitmapImage.Freeze();

         dialog.ImageSource = bitmapImage;
         dialog.AssemblyInformations.Add(new AssemblyInformation(Assembly.GetExecutingAssembly()));
         dialog.AssemblyInformations.Add(new AssemblyInformation(Assembly.GetAssembly(typeof (MainWindowViewModel))));
         dialog.AssemblyInformations.Add(new AssemblyInformation(Assembly.GetAssembly(typeof (VersionInformation))));

         dialog.ShowDialog();
      }
   }
}
