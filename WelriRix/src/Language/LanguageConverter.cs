using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace WelriRix.Language {

	// for binding with parameter use
	// Text="{Binding Converter={StaticResource LangConv},ConverterParameter=stringname}"
	// as static resource runtime errors will happen, therefore dynamic resource as xml source is used
	// thus a value is returned as well
	public class LanguageConverter: IValueConverter, INotifyPropertyChanged {
		/// <summary>
		/// Every instance subscribes at construction outside the designer, so App.MyLanguageHandler
		/// must exist before the first converter is created. The subscription is never removed.
		/// </summary>
		public LanguageConverter ( ) {
			if ( !(bool)DesignerProperties.IsInDesignModeProperty.GetMetadata ( typeof ( DependencyObject ) ).DefaultValue ) {
				App.MyLanguageHandler.LanguageChanged += ChangeCulture;
			}
		}

		/// <summary>
		/// Returns its own name. This is the property that ChangeCulture reports as changed.
		/// </summary>
		public string LanguageStringPath {
			get { return "LanguageStringPath"; }
		}

		#region eventhandling

		public event PropertyChangedEventHandler PropertyChanged;

		#endregion

		/// <summary>
		/// Converts the specified string to the corresponding language-string.
		/// </summary>
		/// <param name="value">The string to convert.</param>
		/// <param name="targetType">Not used.</param>
		/// <param name="parameter">The string to parse. Example: "Save"</param>
		/// <param name="culture">Not used.</param>
		/// <returns>The language-string for the given parameter</returns>
		public object Convert ( object value, Type targetType, object parameter, CultureInfo culture ) {
			// The bound value is only checked for being a non-null string. The lookup key comes
			// from ConverterParameter.
			if ( value == null || !( value is string ) ) {
				return "Wrong Language Binding! Set Path/Source!";
			} else {
				if ( parameter != null ) {
					// Same order as GetLocalizedString: current strings, then default strings,
					// then marker text.
					if ( App.MyLanguageHandler.LanguageStrings.ContainsKey ( (string)parameter ) ) {
						return App.MyLanguageHandler.LanguageStrings[ (string)parameter ];
					} else if ( App.MyLanguageHandler.DefaultLanguageStrings.ContainsKey ( (string)parameter ) ) {
						return App.MyLanguageHandler.DefaultLanguageStrings[ (string)parameter ];
					} else {
						if ( (bool)DesignerProperties.IsInDesignModeProperty.GetMetadata ( typeof ( DependencyObject ) ).DefaultValue ) {
							MessageBox.Show ( "Translation of '" + (string)parameter + "' not found", "Design Mode" );
						}
						return (string)parameter + " Error: Translation not found!";
					}
				} else {
					if ( (bool)DesignerProperties.IsInDesignModeProperty.GetMetadata ( typeof ( DependencyObject ) ).DefaultValue ) {
						MessageBox.Show ( "Translation of NULL(!) not found", "Design Mode" );
					}
					return " NULL(!) Error: Translation not found!";
				}
			}
		}

		public object ConvertBack ( object value, Type targetType, object parameter, CultureInfo culture ) {
			throw new NotSupportedException ( "This method should never be called" );
		}

		public void ChangeCulture ( object sender, LanguageUpdatedArgs ca ) {
			if ( PropertyChanged != null ) {
				// Raising a change for LanguageStringPath makes bindings on it re-run Convert
				// after each language switch.
				PropertyChanged ( this, new PropertyChangedEventArgs ( "LanguageStringPath" ) );
			}
		}
	}
}
