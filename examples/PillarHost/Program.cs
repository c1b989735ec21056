// Example of 012, the PC Health & Security pillar: the host's part and no more, a window whose frame
// navigates to each page of the pillar (one button a page); the pages take their gadgets from the
// pillar's own PCHSFactory and their texts from DorreVan.PCHealthSecurityPillar.Content.xml, built
// beside this exe. WPF: built here, runs on Windows.
using System;
using System.Windows;
using System.Windows.Controls;
using DorreVan.PCHealthSecurity.Windows;

namespace PillarHost
{
    class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            Frame frame = new Frame();
            StackPanel buttons = new StackPanel();
            buttons.Orientation = Orientation.Horizontal;
            foreach (Type page in new Type[] { typeof(BatteryHealth), typeof(InternetConnection), typeof(PCTuneUp),
                typeof(PrinterStatus), typeof(Security), typeof(SystemStorage), typeof(Warranty) })
            {
                Type pageType = page;
                Button button = new Button();
                button.Content = pageType.Name;
                button.Click += delegate { frame.Navigate(Activator.CreateInstance(pageType)); };
                buttons.Children.Add(button);
            }
            DockPanel panel = new DockPanel();
            DockPanel.SetDock(buttons, Dock.Top);
            panel.Children.Add(buttons);
            panel.Children.Add(frame);

            Window window = new Window();
            window.Title = "PC Health & Security";
            window.Width = 800;
            window.Height = 600;
            window.Content = panel;
            new Application().Run(window);
        }
    }
}
