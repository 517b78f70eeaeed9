// Stands in for Android's dialog windows (AlertDialog, the action sheet list, the prompt with its
// text field): receives the page dialogs Xamarin.Forms sends through MessagingCenter, as the
// Android platform does, shows the newest one on screen and completes it with the user's answer.
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace TradeCensus.Device
{
    sealed class Dialogs
    {
        readonly List<object> _pending = new List<object>();

        public void Subscribe()
        {
            MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (page, args) => Add(args));
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName, (page, args) => Add(args));
            MessagingCenter.Subscribe<Page, PromptArguments>(this, Page.PromptSignalName, (page, args) => Add(args));
        }

        void Add(object args)
        {
            lock (_pending)
                _pending.Add(args);
        }

        object Top
        {
            get { lock (_pending) return _pending.LastOrDefault(); }
        }

        /// <summary>Closes every open dialog without an answer, as when the app's window goes away.</summary>
        public void Clear()
        {
            lock (_pending)
                _pending.Clear();
        }

        public void Show(List<string> lines)
        {
            switch (Top)
            {
                case AlertArguments alert:
                    lines.Add($"--- alert: {alert.Title}");
                    Message(lines, alert.Message);
                    lines.Add("    " + string.Join(" ", new[] { alert.Accept, alert.Cancel }.Where(b => b != null).Select(b => $"[{b}]")));
                    break;
                case ActionSheetArguments sheet:
                    lines.Add($"--- choose: {sheet.Title}");
                    var buttons = (sheet.Buttons ?? Enumerable.Empty<string>()).Concat(new[] { sheet.Destruction, sheet.Cancel }).Where(b => b != null);
                    lines.Add("    " + string.Join(" ", buttons.Select(b => $"[{b}]")));
                    break;
                case PromptArguments prompt:
                    lines.Add($"--- prompt: {prompt.Title}");
                    Message(lines, prompt.Message);
                    lines.Add($"    [{prompt.Placeholder ?? "text"}: {prompt.InitialValue}] [{prompt.Accept}] [{prompt.Cancel}]");
                    break;
            }
        }

        static void Message(List<string> lines, string message)
        {
            if (!string.IsNullOrEmpty(message))
                lines.AddRange(message.Replace("\r", "").Split('\n').Select(l => "    " + l));
        }

        public bool Open => Top != null;

        /// <summary>Answers the newest dialog: a button of an alert or action sheet, or the text of a prompt.</summary>
        /// <returns>null when answered, else what went wrong.</returns>
        public string Answer(string answer)
        {
            var top = Top;
            switch (top)
            {
                case null:
                    return "no dialog is open";
                case AlertArguments alert:
                    if (Is(answer, alert.Accept))
                        Close(top, () => alert.SetResult(true));
                    else if (Is(answer, alert.Cancel))
                        Close(top, () => alert.SetResult(false));
                    else
                        return $"the alert has no button '{answer}'";
                    return null;
                case ActionSheetArguments sheet:
                    var buttons = (sheet.Buttons ?? Enumerable.Empty<string>()).Concat(new[] { sheet.Destruction, sheet.Cancel }).Where(b => b != null).ToList();
                    var button = buttons.FirstOrDefault(b => Is(answer, b)) ?? buttons.FirstOrDefault(b => b.StartsWith(answer, StringComparison.OrdinalIgnoreCase));
                    if (button == null)
                        return $"the list has no entry '{answer}'";
                    Close(top, () => sheet.SetResult(button));
                    return null;
                case PromptArguments prompt:
                    // Cancel gives null, like the platform's cancel button; anything else is the typed text.
                    if (Is(answer, prompt.Cancel))
                        Close(top, () => prompt.SetResult(null));
                    else
                        Close(top, () => prompt.SetResult(answer));
                    return null;
                default:
                    return "unknown dialog";
            }
        }

        /// <summary>The back key on the open dialog: Android cancels it (an alert gives false, the others null).</summary>
        public void Cancel()
        {
            var top = Top;
            switch (top)
            {
                case AlertArguments alert:
                    Close(top, () => alert.SetResult(false));
                    break;
                case ActionSheetArguments sheet:
                    Close(top, () => sheet.SetResult(null));
                    break;
                case PromptArguments prompt:
                    Close(top, () => prompt.SetResult(null));
                    break;
            }
        }

        static bool Is(string answer, string button) => button != null && string.Equals(answer.Trim(), button, StringComparison.OrdinalIgnoreCase);

        void Close(object dialog, Action complete)
        {
            lock (_pending)
                _pending.Remove(dialog);
            complete();
        }
    }
}
