/*
 * Wraps a single-choice AlertDialog in which item taps and the negative button share one click
 * listener. Either action reaches OnSelect, which passes the chosen item text to OnConfirm or
 * calls OnCancel, and then clears Shown. Any dismissal goes through the dismiss listener to
 * OnExit, which also clears Shown. Shown therefore tells whether the dialog built here is still
 * open.
 */
using System;

namespace Aquarius
{
    using Android.App;
    using Android.Net;
    using Android.Runtime;
    using Android.Content;
    using Android.Graphics;
    using Android.Graphics.Drawables;
    using Android.Content.PM;
    using Android.Provider;

    public class AppSingleDlg
    {
        /// <summary>
        /// Bridges the Java click callback to a managed delegate. It is used both for the item list
        /// and for the negative button.
        /// </summary>
        private class ChoiceOnClickListener : Java.Lang.Object, IDialogInterfaceOnClickListener
        {
            public Action<int> OnSelect { get; set; }

            public void OnClick(IDialogInterface dialog, int which)// position是返回你选择的具体值
            {
                if (OnSelect != null)
                {
                    // An item index is 0 or more. DialogButtonType.Negative is the negative
                    // button, which closes the dialog on its own, so there is no Cancel call for it.
                    if (which >= 0)
                    {
                        OnSelect(which);
                        dialog.Cancel();
                    }
                    else if (which == (int)DialogButtonType.Negative)
                    {
                        OnSelect(which);
                    }
                }
            }
        }

        private class ChoiceOnDismissListener : Java.Lang.Object, IDialogInterfaceOnDismissListener
        {
            public Action OnExit { get; set; }

            /// <summary>
            /// Calls OnExit, then Cancel on the dialog that is already being dismissed.
            /// </summary>
            public void OnDismiss(IDialogInterface dialog)
            {
                if (OnExit != null)
                {
                    OnExit();
                    dialog.Cancel();
                }
            }
        }

        public bool Shown { get; private set; }

        private Activity _Context;
        private ChoiceOnClickListener _OnSelect;
        private ChoiceOnDismissListener _OnExit;
        private Action<string> _OnConfirm;
        private Action _OnCancel;
        private string _Title = string.Empty;
        private string[] _Items;
        private string _Cancel = string.Empty;

        /// <summary>
        /// Show and OnSelect do nothing unless every argument is set and the title, cancel text and
        /// item list are non-empty, OnCancel included, since OnSelect calls it.
        /// </summary>
        private bool Initialized { get { return _OnSelect != null && _OnSelect.OnSelect != null && _Context != null && !string.IsNullOrEmpty(_Title) && !string.IsNullOrEmpty(_Cancel) && _Items != null && _Items.Length > 0 && _OnConfirm != null && _OnCancel != null; } }

        /// <summary>
        /// Arguments are stored as given and checked only later, through Initialized, when Show or
        /// OnSelect runs.
        /// </summary>
        public AppSingleDlg(Activity Context, string Title, string Cancel, string[] Items, Action<string> OnConfirm, Action OnCancel)
        {
            _Context = Context;
            _OnSelect = new ChoiceOnClickListener();
            _OnSelect.OnSelect = OnSelect;
            _OnExit = new ChoiceOnDismissListener();
            _OnExit.OnExit = OnExit;
            _OnConfirm = OnConfirm;
            _OnCancel = OnCancel;
            _Items = Items;
            _Title = Title;
            _Cancel = Cancel;
            Shown = false;
        }

        public bool Show()
        {
            if (!Initialized) return false;

            AlertDialog.Builder builder = new AlertDialog.Builder(_Context);
            builder.SetTitle(_Title.Trim());
            // A checked index of -1 leaves no item preselected.
            builder.SetSingleChoiceItems(_Items, -1, _OnSelect);
            builder.SetOnDismissListener(_OnExit);
            builder.SetNegativeButton(_Cancel.Trim(), _OnSelect);
            // Shown is set only when the builder returned a dialog. Show returns false without
            // building anything when the setup is incomplete.
            Shown = builder.Show() != null;
            return Shown;
        }

        public void OnSelect(int index)
        {
            if (!Initialized) return;

            // Any index outside the list, including DialogButtonType.Negative from the negative
            // button, is treated as a cancel.
            if (index >= 0 && index < _Items.Length)
            {
                _OnConfirm(_Items[index]);
            }
            else
            {
                _OnCancel();
            }

            Shown = false;
        }

        public void OnExit()
        {
            Shown = false;
        }
    }
}
