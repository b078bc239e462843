// Stand-in for Acr.UserDialogs (not served here): only the members CyleRia calls.
namespace Acr.UserDialogs
{
    /// <summary>
    /// One dialog call as the app made it. Kind is "alert", "confirm", "toast", "loading" or
    /// "hide-loading"; Answer is set for a confirm only.
    /// </summary>
    public class DialogEntry
    {
        public DialogEntry(string kind, string message, string title = null, string okText = null, string cancelText = null, bool? answer = null)
        {
            Kind = kind;
            Message = message;
            Title = title;
            OkText = okText;
            CancelText = cancelText;
            Answer = answer;
        }

        public string Kind { get; }

        public string Message { get; }

        public string Title { get; }

        public string OkText { get; }

        public string CancelText { get; }

        public bool? Answer { get; }

        public override string ToString()
        {
            switch (Kind)
            {
                case "confirm":
                    return $"confirm: {(Title == null ? string.Empty : Title + ": ")}{Message} [{OkText ?? "OK"}/{CancelText ?? "Cancel"}] -> {(Answer == true ? OkText ?? "OK" : CancelText ?? "Cancel")}";
                case "hide-loading":
                    return "loading hidden";
                case "loading":
                    return Message == null ? "loading" : $"loading: {Message}";
                default:
                    return $"{Kind}: {Message}";
            }
        }
    }
}
