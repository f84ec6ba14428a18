/*
 * Keeps validation errors per property for WPF data binding through INotifyDataErrorInfo. A
 * derived class calls CheckProperty with a key and a validity flag; that stores or removes the
 * key's error list in one dictionary, raises ErrorsChanged for the key, then raises property
 * change notifications for HasErrors and HasNoErrors. GetErrors and HasErrors both read that same
 * dictionary.
 */
namespace MelsaRa.AutoBackup.LibUI.Logic
{
    using MelsaRa.Shared.Lib.UI.MVVM;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.ComponentModel;

    public class InputValidation : ObservableObject, INotifyDataErrorInfo
    {
        public event EventHandler<DataErrorsChangedEventArgs>? ErrorsChanged;

        private void RaiseErrorsChanged(string propertyName)
        {
            ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));
        }

        public IEnumerable GetErrors(string? propertyName)
        {
            // A null or empty name, or a key with no entry, gets an empty sequence rather than
            // null, so the binding has nothing to show.
            if (string.IsNullOrEmpty(propertyName) ||
                _validationErrors.ContainsKey(propertyName) == false)
            {
                return Array.Empty<string>();
            }
            return _validationErrors[propertyName];
        }

        private readonly Dictionary<string, ICollection<string>> _validationErrors = new Dictionary<string, ICollection<string>>();

        public bool HasErrors => this._validationErrors.Count > 0;

        public bool HasNoErrors
        {
            get
            {
                return !this.HasErrors;
            }
        }

        /// <summary>
        /// An invalid result replaces any earlier list for the key, so each key holds at most one
        /// message; with an empty error the key is still stored with zero messages and HasErrors
        /// turns true.
        /// </summary>
        protected void CheckProperty(string propertyKey, bool isValid, string error = "")
        {
            ICollection<string> errors = new List<string>();
            if (!string.IsNullOrEmpty(error))
            {
                errors.Add(error);
            }

            if (isValid == false)
            {
                this._validationErrors[propertyKey] = errors;
                this.RaiseErrorsChanged(propertyKey);
            }
            else
            {
                // A valid result raises ErrorsChanged only when the key had an entry, so repeated
                // valid checks do not notify for that key.
                if (this._validationErrors.ContainsKey(propertyKey))
                {
                    this._validationErrors.Remove(propertyKey);
                    this.RaiseErrorsChanged(propertyKey);
                }
            }
            
            // These two notifications go out on every call, even when the error state did not
            // change.
            RaisePropertyChanged(nameof(HasErrors));
            RaisePropertyChanged(nameof(HasNoErrors));
        }
    }
}
