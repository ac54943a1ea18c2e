using Prism.Mvvm;

// ReSharper disable once CheckNamespace
namespace Lantatro.App.Models
{
    public class Language : BindableBase
    {
        /// <summary>
        /// Culture code, such as en-US; it also names the language dictionary.
        /// </summary>
        public string Code
        {
            get => code;
            set
            {
                if (string.Equals(code, value, System.StringComparison.Ordinal)) return;
                code = value;
                OnPropertyChanged(nameof(Code));
            }
        }

        public string Name
        {
            get => name;
            set
            {
                if (string.Equals(name, value, System.StringComparison.Ordinal)) return;
                name = value;
                OnPropertyChanged(nameof(Name));
            }
        }

        private string code;
        private string name;
    }
}
