// Stand-ins for the LORVIVIO.Editor services a host hands to a command action, which cannot be had.
using System.Windows;

namespace LORVIVIO.Editor
{
    /// <summary>
    /// Shows a message to the user.
    /// </summary>
    public interface IMessageBoxService
    {
        void Show(string message, string caption, MessageBoxButton button, MessageBoxImage icon);
    }

    /// <summary>
    /// The common dialogs of the host; the commands ask for it but call none of its members.
    /// </summary>
    public interface ICommonDialogService
    {
    }
}
