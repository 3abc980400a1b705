/*
 * Attached properties that let an ICommand set in XAML handle a built-in or custom routed command
 * on a UIElement. Each property's change callback passes the element, the new value and one routed
 * command to RegisterCommandBinding, which wraps the ICommand in a CommandBinding. Keyboard
 * gestures, menu items and buttons that raise the routed command inside that element then reach
 * the bound command. Every Get/Set pair follows the WPF attached-property naming pattern so that
 * XAML can find it.
 */
using System.Windows;
using System.Windows.Input;

namespace DigitalMicrophoneManager
{
    /// <summary>
    /// ApplicationCommandBindings
    /// </summary>
    public static class ApplicationCommandBindings
    {
        #region アプリケーションコマンドのBindingのための設定。

        /// <summary>
        /// The callback fires only when the value actually changes, so setting the same command
        /// instance again adds no second binding.
        /// </summary>
        public static DependencyProperty NewCommandProperty =
            DependencyProperty.RegisterAttached("NewCommand", typeof(ICommand), typeof(ApplicationCommandBindings),
                new PropertyMetadata((s, e) => RegisterCommandBinding(s, e, ApplicationCommands.New)));

        public static void SetNewCommand(UIElement element, ICommand value)
        {
            element.SetValue(NewCommandProperty, value);
        }

        public static ICommand GetNewCommand(UIElement element)
        {
            return (ICommand)element.GetValue(NewCommandProperty);
        }

        /// <summary>
        /// Same pattern as NewCommand, bound to ApplicationCommands.Close.
        /// </summary>
        public static DependencyProperty CloseCommandProperty =
            DependencyProperty.RegisterAttached("CloseCommand", typeof(ICommand), typeof(ApplicationCommandBindings),
                new PropertyMetadata((s, e) => RegisterCommandBinding(s, e, ApplicationCommands.Close)));

        public static void SetCloseCommand(UIElement element, ICommand value)
        {
            element.SetValue(CloseCommandProperty, value);
        }

        public static ICommand GetCloseCommand(UIElement element)
        {
            return (ICommand)element.GetValue(CloseCommandProperty);
        }

        public static DependencyProperty OpenCommandProperty =
            DependencyProperty.RegisterAttached("OpenCommand", typeof(ICommand), typeof(ApplicationCommandBindings),
                new PropertyMetadata((s, e) => RegisterCommandBinding(s, e, ApplicationCommands.Open)));

        public static void SetOpenCommand(UIElement element, ICommand value)
        {
            element.SetValue(OpenCommandProperty, value);
        }

        public static ICommand GetOpenCommand(UIElement element)
        {
            return (ICommand)element.GetValue(OpenCommandProperty);
        }

        public static DependencyProperty SaveCommandProperty =
            DependencyProperty.RegisterAttached("SaveCommand", typeof(ICommand), typeof(ApplicationCommandBindings),
                new PropertyMetadata((s, e) => RegisterCommandBinding(s, e, ApplicationCommands.Save)));

        public static void SetSaveCommand(UIElement element, ICommand value)
        {
            element.SetValue(SaveCommandProperty, value);
        }

        public static ICommand GetSaveCommand(UIElement element)
        {
            return (ICommand)element.GetValue(SaveCommandProperty);
        }

        public static DependencyProperty SaveAsCommandProperty =
            DependencyProperty.RegisterAttached("SaveAsCommand", typeof(ICommand), typeof(ApplicationCommandBindings),
                new PropertyMetadata((s, e) => RegisterCommandBinding(s, e, ApplicationCommands.SaveAs)));

        public static void SetSaveAsCommand(UIElement element, ICommand value)
        {
            element.SetValue(SaveAsCommandProperty, value);
        }

        public static ICommand GetSaveAsCommand(UIElement element)
        {
            return (ICommand)element.GetValue(SaveAsCommandProperty);
        }
        public static DependencyProperty UndoCommandProperty =
            DependencyProperty.RegisterAttached("UndoCommand", typeof(ICommand), typeof(ApplicationCommandBindings),
                new PropertyMetadata((s, e) => RegisterCommandBinding(s, e, ApplicationCommands.Undo)));

        public static void SetUndoCommand(UIElement element, ICommand value)
        {
            element.SetValue(UndoCommandProperty, value);
        }

        public static ICommand GetUndoCommand(UIElement element)
        {
            return (ICommand)element.GetValue(UndoCommandProperty);
        }

        public static DependencyProperty RedoCommandProperty =
            DependencyProperty.RegisterAttached("RedoCommand", typeof(ICommand), typeof(ApplicationCommandBindings),
                new PropertyMetadata((s, e) => RegisterCommandBinding(s, e, ApplicationCommands.Redo)));

        public static void SetRedoCommand(UIElement element, ICommand value)
        {
            element.SetValue(RedoCommandProperty, value);
        }

        public static ICommand GetRedoCommand(UIElement element)
        {
            return (ICommand)element.GetValue(RedoCommandProperty);
        }

        // CEILING-7 10-01-12-01/スタート画面無効化
        public static readonly RoutedUICommand ExitCommand =
             new RoutedUICommand("Exit", "Exit", typeof(ApplicationCommandBindings));

        /// <summary>
        /// Binds the custom ExitCommand above rather than a built-in command, so sources in XAML
        /// must raise this class's ExitCommand.
        /// </summary>
        public static DependencyProperty ExitCommandProperty =
            DependencyProperty.RegisterAttached("ExitCommand", typeof(ICommand), typeof(ApplicationCommandBindings),
                new PropertyMetadata((s, e) => RegisterCommandBinding(s, e, ExitCommand)));

        public static void SetExitCommand(UIElement element, ICommand value)
        {
            element.SetValue(ExitCommandProperty, value);
        }

        public static ICommand GetExitCommand(UIElement element)
        {
            return (ICommand)element.GetValue(ExitCommandProperty);
        }

        // CEILING-7 10-01-12-01/スタート画面無効化
        public static readonly RoutedUICommand ReturnToStartWindowCommand =
            new RoutedUICommand("ReturnToStartWindow", "ReturnToStartWindow", typeof(ApplicationCommandBindings));

        /// <summary>
        /// Binds ReturnToStartWindowCommand from above in the same way as ExitCommandProperty.
        /// </summary>
        public static DependencyProperty ReturnToStartWindowCommandProperty =
            DependencyProperty.RegisterAttached("ReturnToStartWindowCommand", typeof(ICommand), typeof(ApplicationCommandBindings),
                new PropertyMetadata((s, e) => RegisterCommandBinding(s, e, ReturnToStartWindowCommand)));

        public static void SetReturnToStartWindowCommand(UIElement element, ICommand value)
        {
            element.SetValue(ReturnToStartWindowCommandProperty, value);
        }

        public static ICommand GetReturnToStartWindowCommand(UIElement element)
        {
            return (ICommand)element.GetValue(ReturnToStartWindowCommandProperty);
        }    

        /// <summary>
        /// Shared by every property callback; the routed command decides which command the new
        /// binding answers.
        /// </summary>
        private static void RegisterCommandBinding(DependencyObject obj, DependencyPropertyChangedEventArgs changedArgs,
                                                   RoutedUICommand routedCommand)
        {
            UIElement element = obj as UIElement;
            // CommandBindings exists only on UIElement, so any other target returns here without a
            // binding.
            if (element == null) return; //Attachは UIElement にのみ可能とする

            ICommand command = changedArgs.NewValue as ICommand;
            // A null value, or one that is not an ICommand, returns before any binding is made.
            if (command == null) return;

            // Both lambdas capture this command instance, so the binding keeps calling the command
            // that was set when it was created.
            var commandBinding = new CommandBinding(routedCommand,
                (s, e) =>
                {
                    // e.Parameter comes from the source that raised the routed command, such as a
                    // button's CommandParameter.
                    command.Execute(e.Parameter);
                },
                (s, e) =>
                {
                    // CanExecute is always asked with null, whatever parameter the source
                    // supplies.
                    e.CanExecute = command.CanExecute(null);
                });

            // The instance binding lets this element handle the command when it is raised within
            // it.
            element.CommandBindings.Add(commandBinding);
        }
        #endregion
    }
} // namespace DigitalMicrophoneManager
