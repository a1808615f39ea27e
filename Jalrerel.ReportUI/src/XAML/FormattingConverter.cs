using System;
using System.Windows.Data;
using Jalrerel.PluginSDK;
using NETXPF.Library;

namespace Jalrerel.ReportUI.XAML
{
    /// <summary>
    ///   Converts data passed in to the appropriate Format</summary>
    [ValueConversion(typeof(Object), typeof(String))]
    public class FormattingConverter : IValueConverter
    {

        #region Converter Methods

        /// <summary>
        ///   Converts object to string</summary>
        /// <param name="value">
        ///   Object to convert</param>
        /// <param name="targetType">
        ///   Type to convert to</param>
        /// <param name="parameter">
        ///   Parameter to parse</param>
        /// <param name="culture">
        ///   Culture to use</param>
        /// <returns>
        ///   Converted string</returns>
        public Object Convert(Object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
        {
            String Format = parameter as String;
            if (Format != null)
            {
                if (Format.StartsWith("sig"))
                {
                    // Only the single character after "sig" is read, so "sig3" gives 3 digits and
                    // "sig12" gives 1; the value must unbox as a double or the cast throws.
                    int digits = int.Parse(Format[3].ToString());
                    return NETXPF.Library.Format.FormatSigDigits((double)value, digits);
                }
                else
                {
                    // Any other parameter is used as a composite format such as "{0:N2}",
                    // formatted with the binding culture.
                    return String.Format(culture, Format, value);
                }
            }
            // Without a parameter the value is converted with ToString, so a null value throws
            // here.
            return value.ToString();
        }

        /// <summary>
        ///   Converts object to string</summary>
        /// <param name="value">
        ///   Object to convert</param>
        /// <param name="targetType">
        ///   Type to convert to</param>
        /// <param name="parameter">
        ///   Parameter to parse</param>
        /// <param name="culture">
        ///   culture to use</param>
        /// <returns>
        ///   Converted object</returns>
        public Object ConvertBack(Object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
        {
            // Conversion is one-way; two-way bindings get null back.
            return null;
        }

        #endregion
    }
}
