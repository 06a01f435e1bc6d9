using System.Windows;

namespace PritaVio.SetupW
{
   /// <summary>
   /// App.xaml 的交互逻辑
   /// </summary>
   public partial class App : Application
   {
   }
}
