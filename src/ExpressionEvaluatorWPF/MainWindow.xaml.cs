/*
 * Window that sends each entered line to CommandProcessor.ProcessCommand and appends the returned
 * text to the output box, which starts with the banner. History lives in two stacks. olderCommands
 * holds earlier lines, and newerCommands holds recalled ones with the shown line on top. Up and
 * Down move entries between the stacks, and Execute pours newerCommands back so the history keeps
 * its order. When minimized, the window leaves the taskbar for a tray icon, and clicking that icon
 * restores it.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using System.Windows.Forms;

namespace ExpressionEvaluatorWPF
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        private NotifyIcon NotifyIcon = new NotifyIcon();
        private Stack<string> olderCommands = new Stack<string>();
        private Stack<string> newerCommands = new Stack<string>();
        public MainWindow()
        {
            InitializeComponent();

            NotifyIcon.Icon = Properties.Resources.expeva;
            NotifyIcon.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.NotifyIcon_MouseClick);
            NotifyIcon.MouseClick += new System.Windows.Forms.MouseEventHandler(this.NotifyIcon_MouseClick);

            tbOutput.Text += ExpressionEvaluator.CommandProcessor.Initialize();
            tbCommand.Focus();
        }

        private void tbCommand_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                Execute();
                tbCommand.Focus();
            }
            else if(e.Key == Key.Up)
            {
                if (olderCommands.Count > 0)
                {
                    // The recalled text is also pushed onto the other stack, on top of the newer
                    // command that Down returns to.
                    newerCommands.Push(olderCommands.Peek());
                    tbCommand.Text = olderCommands.Pop();
                }
            }
            else if (e.Key == Key.Down)
            {
                // More than one entry is needed because the top entry is the line on screen. Down
                // stops at the newest recalled line and never clears the box.
                if (newerCommands.Count > 1)
                {
                    olderCommands.Push(newerCommands.Pop());
                    tbCommand.Text = newerCommands.Peek();
                }
            }
        }
        
        private void bExecute_Click(object sender, RoutedEventArgs e)
        {
            Execute();
        }

        private void Execute()
        {
            tbOutput.Text += ExpressionEvaluator.CommandProcessor.ProcessCommand(tbCommand.Text);
            // Puts recalled lines back in their original order before the executed line goes on
            // top. After a and b, one Up, then running c, the stack reads c, b, a.
            while (newerCommands.Count >= 1)
            {
                olderCommands.Push(newerCommands.Pop());
            }
            olderCommands.Push(tbCommand.Text);
            tbOutput.ScrollToEnd();
            tbCommand.Text = "";            
        }
        private void NotifyIcon_MouseClick(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            // Single and double clicks both restore the window, and a window minimized from
            // maximized comes back at normal size.
            this.WindowState = WindowState.Normal;
        }

        private void Window_StateChanged(object sender, EventArgs e)
        {
            // A maximized window changes nothing here. Only Minimized and Normal swap between tray
            // and taskbar.
            if (WindowState == System.Windows.WindowState.Minimized)
            {
                this.ShowInTaskbar = false;
                NotifyIcon.Visible = true;

            }

            else if (WindowState == System.Windows.WindowState.Normal)
            {
                NotifyIcon.Visible = false;
                this.ShowInTaskbar = true;
            }
        }
    }
}
