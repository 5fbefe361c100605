/*
 * Starts the WPF application by running a new MainWindow from Main.
 */
namespace DataSchema {
    
    
    public class App : System.Windows.Application {
        
        public App() {
        }

        [System.STAThread]
        public static void Main() {
            new App().Run(new MainWindow());
        }
    }
}
