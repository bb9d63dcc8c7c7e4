using System.Windows;

namespace TorroVik.Interfaces
{
    /// <summary>
    /// Custom Dialog, Show Message/Asking input from user
    /// </summary>
    public interface IInteraction
    {
        /// <summary>
        /// Show Message Box
        /// </summary>
        /// <param name="title">Title of the Message Box</param>
        /// <param name="msg">Message to Show</param>
        /// <param name="imgToShow">Normal Information (by default)</param>
        void ShowSimpleMessage(string title, string msg, MessageBoxImage imgToShow = MessageBoxImage.Asterisk);

        /// <summary>
        /// Asking a Question to User with Yes/No Options
        /// </summary>
        /// <param name="title">Title of the Message Box</param>
        /// <param name="msg">Message Content/Question</param>
        bool AskYesNoQuestion(string title, string msg);

        /// <summary>
        /// Asking a Question to User with Yes/No Options
        /// </summary>
        /// <param name="title">Title of the Message Box</param>
        /// <param name="msg">Message Content/Question</param>
        bool AskYesNoQuestionWarning(string title, string msg);

        /// <summary>
        /// Get Filename from Save File Dialog
        /// </summary>
        /// <param name="title">Title of the Message Box</param>
        /// <param name="warnIfExists">Should warned if already Exists</param>
        /// <param name="extension">filter with particular extensions. Just passed the extension name</param>
        /// <returns>Complete Path of the File which was intended to Save</returns>
        string GetSaveFilename(string title, bool warnIfExists = true, string extension = "");

        /// <summary>
        /// Get Filename from Open File Dialog
        /// </summary>
        /// <param name="title">Title of the Message Box</param>
        /// <param name="extension">filter with particular extensions. Just passed the extension name</param>
        /// <param name="defaultDir">Set Default Directory in the Open File Dialog</param>
        /// <returns>Complete Path of the File which was intended to Open</returns>
        string GetOpenFilename(string title, string extension = "", string defaultDir = "");

    }
}
