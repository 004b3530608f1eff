using System.Runtime.CompilerServices;
using CommunityToolkit.Mvvm.ComponentModel;

namespace SealCheck.Models
{
    public class BaseViewModel : ObservableObject
    {
        /// <summary>
        /// Sets the field and, when the value changed, raises PropertyChanged for the calling property.
        /// </summary>
        protected void SetValue<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            SetProperty(ref field, value, propertyName);
        }
    }
}
