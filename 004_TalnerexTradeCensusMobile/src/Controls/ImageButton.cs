/*
 * A bindable view carrying two image names plus a command and its parameter. The images and
 * command are plain bindable properties with null defaults. InvokeCommand runs the bound command
 * only when one is set and it accepts the current parameter.
 */
using System.Windows.Input;
using Xamarin.Forms;

namespace Talnerex.TradeCensus.Mobile.Controls
{
    /// <summary>
    /// Button drawn with a default and a tapped image; the platform renderer calls InvokeCommand on a click.
    /// </summary>
    public class ImageButton : View
    {
        public static readonly BindableProperty DefaultImageProperty = BindableProperty.Create(nameof(DefaultImage), typeof(string), typeof(ImageButton), null);
        public string DefaultImage
        {
            get { return (string)GetValue(DefaultImageProperty); }
            set { SetValue(DefaultImageProperty, value); }
        }

        public static readonly BindableProperty TappedImageProperty = BindableProperty.Create(nameof(TappedImage), typeof(string), typeof(ImageButton), null);
        public string TappedImage
        {
            get { return (string)GetValue(TappedImageProperty); }
            set { SetValue(TappedImageProperty, value); }
        }

        public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(ImageButton), null);
        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }

        /// <summary>
        /// The parameter is typed object, so any bound value is passed unchanged to both CanExecute
        /// and Execute.
        /// </summary>
        public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(ImageButton), null);
        public object CommandParameter
        {
            get { return GetValue(CommandParameterProperty); }
            set { SetValue(CommandParameterProperty, value); }
        }

        /// <summary>
        /// Runs the command with its parameter when it can execute.
        /// </summary>
        public void InvokeCommand()
        {
            // Command is read through GetValue on each access, so the null check stops a
            // NullReferenceException when nothing is bound. When CanExecute returns false, the
            // call does nothing.
            if (Command != null && Command.CanExecute(CommandParameter))
            {
                Command.Execute(CommandParameter);
            }
        }
    }
}
