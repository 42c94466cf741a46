#pragma warning disable 1591

namespace UIComponentsTest {
    
    
    /// <summary>
    /// App
    /// </summary>
    public partial class App : System.Windows.Application {
        
        /// <summary>
        /// Application Entry Point.
        /// </summary>
        [System.STAThreadAttribute()]
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "9.0.4.0")]
        public static void Main() {
            UIComponentsTest.App app = new UIComponentsTest.App();
            app.Run();
        }
    }
}

#pragma warning restore 1591
