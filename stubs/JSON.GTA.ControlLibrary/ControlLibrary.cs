// Stand-in for the host program's assembly JSON.GTA.ControlLibrary (and its JSON.GTA.Utilities
// namespace): only the controls, dialogs and helpers that the plug-in uses, written from their callers.
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using JSON.GTA.ControlLibrary;

namespace JSON.GTA.ControlLibrary
{
    public class BaseWindow : Window
    {
    }

    public class ImageButton : Button
    {
    }

    public static class ApplicationExt
    {
        public static bool IsUIThread(this Application application)
        {
            return application.Dispatcher.CheckAccess();
        }
    }

    public static class MessageBoxHelper
    {
        public static bool Confirm(string message)
        {
            return MessageBox.Show(message, "确认", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes;
        }

        public static void ShowMessage(string message)
        {
            MessageBox.Show(message, "提示");
        }
    }

    /// <summary>
    /// A small window of labelled text boxes with OK and Cancel; OK closes it with DialogResult true.
    /// </summary>
    public class TextBoxesWindow : BaseWindow
    {
        public readonly TextBox[] Boxes;

        public TextBoxesWindow(string title, params string[] labels)
        {
            Title = title;
            Width = 320;
            SizeToContent = SizeToContent.Height;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            StackPanel panel = new StackPanel { Margin = new Thickness(10) };
            Boxes = new TextBox[labels.Length];
            for (int i = 0; i < labels.Length; i++)
            {
                panel.Children.Add(new TextBlock { Text = labels[i] });
                panel.Children.Add(Boxes[i] = new TextBox { Margin = new Thickness(0, 5, 0, 5) });
            }
            Button ok = new Button { Content = "确定", IsDefault = true, Width = 75, HorizontalAlignment = HorizontalAlignment.Right };
            ok.Click += (s, e) => DialogResult = true;
            panel.Children.Add(ok);
            panel.Children.Add(new Button { Content = "取消", IsCancel = true, Width = 75, HorizontalAlignment = HorizontalAlignment.Right, Margin = new Thickness(0, 5, 0, 0) });
            Content = panel;
        }
    }

    public static class InputDialog
    {
        public static bool ShowInputDialog(string prompt, ref string value)
        {
            TextBoxesWindow window = new TextBoxesWindow("输入", prompt);
            window.Boxes[0].Text = value;
            if (window.ShowDialog() != true) return false;
            value = window.Boxes[0].Text;
            return true;
        }

        public static bool ShowInputDialog(string prompt, ref double value)
        {
            string text = value.ToString();
            double result;
            if (!ShowInputDialog(prompt, ref text) || !double.TryParse(text, out result)) return false;
            value = result;
            return true;
        }

        public static bool ShowInputDialog(string prompt, ref int value)
        {
            string text = value.ToString();
            int result;
            if (!ShowInputDialog(prompt, ref text) || !int.TryParse(text, out result)) return false;
            value = result;
            return true;
        }
    }

    /// <summary>
    /// Asks for a text to find and its replacement; Executed makes the replacement in a text.
    /// </summary>
    public class FindAndReplace : TextBoxesWindow
    {
        public FindAndReplace() : base("查找替换", "查找：", "替换为：")
        {
        }

        public string Executed(string text)
        {
            if (string.IsNullOrEmpty(text) || string.IsNullOrEmpty(Boxes[0].Text)) return text;
            return text.Replace(Boxes[0].Text, Boxes[1].Text);
        }
    }
}

namespace JSON.GTA.Utilities
{
    public class ThreadProxyCallbackResult
    {
        public object Result { get; set; }
    }

    public static class ThreadProxy
    {
        /// <summary>
        /// Runs func on a worker thread, then calls back on the calling UI thread with its result;
        /// when func throws, the message is shown and there is no callback.
        /// </summary>
        public static void Execute<T, TResult>(Func<T, TResult> func, T arg, Action<ThreadProxyCallbackResult> callback)
        {
            System.Windows.Threading.Dispatcher dispatcher = System.Windows.Threading.Dispatcher.CurrentDispatcher;
            ThreadPool.QueueUserWorkItem(state =>
            {
                try
                {
                    TResult result = func(arg);
                    dispatcher.BeginInvoke(callback, new ThreadProxyCallbackResult { Result = result });
                }
                catch (Exception ex)
                {
                    dispatcher.BeginInvoke(new Action<string>(MessageBoxHelper.ShowMessage), ex.Message);
                }
            });
        }
    }
}
