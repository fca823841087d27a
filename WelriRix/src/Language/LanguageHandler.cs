using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Data;
using System.Xml.Linq;
using GartarioWCFLibrary.ExternalController;


namespace WelriRix.Language {
	/// <summary>
	/// This class provides an Event, which is fired as soon as the current language was changed 
	/// and contains the complete resourcefile-content.
	/// </summary>
	public sealed class LanguageHandler {

		#region member variables

		readonly Dictionary<string,string> _languages = new Dictionary<string,string>();
		string _currentLanguageCode = "en-GB";
		Dictionary<string,string> _languageStrings = new Dictionary<string,string>();
		string defaultLanguageCode = "en-GB";
		Dictionary<string,string> _defaultLanguageStrings = new Dictionary<string,string>();
		readonly Dictionary<string,string> _languageFiles = new Dictionary<string,string>();
		readonly Dictionary<string,string> _languageFilesDevice = new Dictionary<string,string>();
		readonly Dictionary<string,string> _languageFilesAssembly = new Dictionary<string,string>();
		readonly List<string> CultureList = new List<string>();
		bool isDefaultLanguageReadIn = false;

		#endregion

		#region Properties

		public Dictionary<string,string> Languages {
			get { return _languages; }
		}

		public string CurrentLanguageCode {
			get { return _currentLanguageCode; }
			set { _currentLanguageCode = value; }
		}

		public Dictionary<string,string> DefaultLanguageStrings {
			get { return _defaultLanguageStrings; }
		}

		public Dictionary<string,string> LanguageStrings {
			get { return _languageStrings; }
		}

		#endregion

		#region event declarations

		public delegate void LanguageUpdatedHandler(
			object sender, LanguageUpdatedArgs ca);

		public event LanguageUpdatedHandler LanguageChanged;

		#endregion

		#region constructing

		public LanguageHandler ( ) {

			// Build the active culture list usefull for later resource name parsing

			foreach ( System.Globalization.CultureInfo ci in System.Globalization.CultureInfo.GetCultures ( System.Globalization.CultureTypes.AllCultures ) ) {
				string strCultureName = "none";
				try {
					strCultureName = System.Globalization.CultureInfo.CreateSpecificCulture ( ci.Name ).Name;
				} catch {
					// test whether a culture with this name exists else dont add it to list 
					// found in some multi-language resource managers (e.g. localization studio)
				}
				// special cases aw-AW, fj-FJ, gv-GB give empty String
				if ( strCultureName != "" ) {
					CultureList.Add ( String.Format ( strCultureName ) );
				}
			}

			// The default value of IsInDesignModeProperty is true only inside a designer host. At
			// runtime the files are read from Resources\Languages next to the executing assembly.
			if ( !(bool)DesignerProperties.IsInDesignModeProperty.GetMetadata ( typeof ( DependencyObject ) ).DefaultValue ) {
				Assembly asm = Assembly.GetExecutingAssembly ( );
				Version asmVersion = asm.GetName ( ).Version;

				DirectoryInfo assemblyDir = new FileInfo ( asm.Location ).Directory;
				try {
					if ( !Directory.Exists ( assemblyDir + @"\Resources\Languages" ) ) {
						throw new Exception ( "The language directory was not found. " + assemblyDir );
					}
				} catch ( Exception ex ) {
					MessageBox.Show ( ex.Message );
				}

				// add all language entries from the language directory to the supported languages list
				DirectoryInfo languageResources = new DirectoryInfo ( assemblyDir + @"\Resources\Languages" );
				FileInfo[] files = languageResources.GetFiles ( "*.xml" );

				// validate the language resources directory
				try {
					if ( files.Length == 0 ) {
						throw new Exception ( "There are no files present in the language directory." );
					}

					bool atLeastOneValid = false;
					bool defaultLanguageFound = false;

					foreach ( FileInfo file in files ) {
						// Only a file named exactly after a culture counts as valid: "de-DE.xml"
						// minus its four-character suffix gives "de-DE", which must be in
						// CultureList. Default fallback needs "en-GB.xml".
						if ( CultureList.Contains ( file.Name.Substring ( 0, file.Name.Length - 4 ) ) ) {	//exclude xml suffix
							atLeastOneValid = true;
							if ( file.Name.Substring ( 0, file.Name.Length - 4 ) == defaultLanguageCode ) {
								defaultLanguageFound = true;
							}
						}
					}

					if ( !atLeastOneValid ) {
						throw new Exception ( "There are no valid language files present in the language directory." );
					}

					if ( !defaultLanguageFound ) {
						MessageBox.Show ( "There is no valid default language file present. No fallback to culture " + defaultLanguageCode + " possible!", "Warning from LanguageHandler", MessageBoxButton.OK, MessageBoxImage.Warning );
					}

				} catch ( Exception ex ) {
					MessageBox.Show ( ex.Message, "Error from LanguageHandler", MessageBoxButton.OK, MessageBoxImage.Error );
					// Returning here leaves _languages and _languageFiles empty, and the
					// constructor finishes without throwing.
					return;
				}

				string xret = string.Empty;
				string name = string.Empty;


				foreach ( FileInfo resourceFile in files ) {
					try {
						// Any file name containing "Device" takes the device branch and skips the
						// "for" and "name" checks.
						if ( !resourceFile.Name.Contains ( "Device" ) ) {
							XElement xDocument = XElement.Load ( resourceFile.FullName );

							// The root attribute "for" must start with "1.", or the file is
							// skipped without error. A missing "for" or "name" attribute ends in
							// the exception below.
							if ( !xDocument.Attribute ( "for" ).Value.ToString ( ).StartsWith ( "1." ) ) {
								continue;
							}

							name = xDocument.Attribute ( "name" ).Value.ToString ( );

							// This is the file name up to the first dot. A culture name marks a
							// general file. Otherwise a name containing "_" + strAssembly + "_" is
							// keyed by its last underscore part, e.g. "Assembly_X_de-DE" gives
							// "de-DE" when strAssembly is "X".
							xret = resourceFile.Name.Split ( '.' )[ 0 ];
							if ( CultureList.Contains ( xret ) ) {
								_languages.Add ( xret, name );
								_languageFiles.Add ( xret, resourceFile.FullName );
							} else {
								string tmpAssembly = "_" + ModelAccess.strAssembly + "_";
								if ( xret.Contains ( tmpAssembly ) ) {
									string[] tmpParts = xret.Split ( '_' );
									_languageFilesAssembly.Add ( tmpParts[ tmpParts.Length - 1 ], resourceFile.FullName );
								}
							}
						} else {
							// special case: device language file, no valid name for language construct
							xret = resourceFile.Name.Split ( '.' )[ 0 ];
							// The third underscore part is the language, e.g. "Device_123_de-DE"
							// gives "de-DE". The key is the full path because several device files
							// may share one language.
							xret = xret.Split ( '_' )[ 2 ];
							_languageFilesDevice.Add ( resourceFile.FullName, xret );
						}
					} catch {
						// A duplicate key, too few underscore parts or a missing attribute all
						// surface here under the file name. The inner exception is not kept.
						throw new Exception ( String.Format ( "The language file named {0} is invalid.", resourceFile.Name ) );
					}
				}

				// Unlike the validation above, this throws out of the constructor.
				if ( _languages.Count ( ) == 0 ) {
					throw new Exception ( "There are no valid language files present in the language directory." );
				}
			} else		// Design Mode
					{
				// for testing purposes only

				MessageBox.Show ( "Hello from LanguageHandler in Design Mode!", "Design Mode" );
				var asmName = Assembly.GetExecutingAssembly ( ).GetName ( );
				var asmVersion = asmName.Version;

				string xret = string.Empty;
				string name = string.Empty;
				string defaultLanguage = string.Empty;

				try {
					// In the designer the files come from the solution's source tree. The solution
					// is found through the running DTE 16.0 instance.
					if ( Type.GetTypeFromProgID ( "VisualStudio.DTE.16.0" ) == null ) {
						MessageBox.Show ( "Type.GetTypeFromProgID returns null. Wrong DTE Version." );
					}
					EnvDTE.DTE dte = ( EnvDTE.DTE )Marshal.GetActiveObject ( "VisualStudio.DTE.16.0" );
					string parent = Path.GetDirectoryName ( dte.Solution.FullName );

					string strAssembly = ModelAccess.strAssembly;
					string languageFileDefault = parent + "\\WelriRix\\Resources\\Languages\\" + defaultLanguageCode + ".xml";
					string languageFileAssembly = parent + "\\WelriRix\\Resources\\Languages\\Assembly_" + strAssembly + "_" + defaultLanguageCode + ".xml";

					XElement xDocument = XElement.Load ( languageFileDefault );
					FileInfo fi = new FileInfo ( languageFileDefault );
					FileInfo fiAssembly = new FileInfo ( languageFileAssembly );

					if ( !File.Exists ( languageFileDefault ) ) {
						throw new Exception ( "The default language file was not found. " );
					}

					if ( !xDocument.Attribute ( "for" ).Value.ToString ( ).StartsWith ( "1." ) ) {
						MessageBox.Show ( "Wrong assembly version for embedded default language!", "Design Mode" );
						return;
					}

					name = xDocument.Attribute ( "name" ).Value.ToString ( );
					defaultLanguage = defaultLanguageCode;

					if ( CultureList.Contains ( defaultLanguage ) ) {
						_languages.Add ( defaultLanguage, name );
						_languageFiles.Add ( defaultLanguage, fi.FullName );
						_languageFilesAssembly.Add ( defaultLanguage, fiAssembly.FullName );
					}

					// set initial values //
					SetLanguageResource ( defaultLanguage );
				} catch ( Exception ex ) {
					MessageBox.Show ( "Error in LanguageHandler: " + ex.ToString ( ), "Design Mode" );
				}
			}
		}

		#endregion

		#region destructing

		~LanguageHandler ( ) {
		}

		#endregion

		#region Functions

		/// <summary>
		/// Sets the culture (system and designspecific), parses the correct languagefile. 
		/// NotifyLanguageChanged() is called at the end to fire the notify event.
		/// </summary>
		/// <param name="languageCode"></param>
		public void SetLanguageResource ( string languageCode ) {
			//check country support
			try {
				// The culture is set first, so an unsupported code throws before any lookup or
				// dictionary state changes.
				Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo ( languageCode );      //main culture in system code culture
				Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo ( languageCode );    //main ui culture in system ui culture   
			} catch {
				throw new Exception ( (String.Format ( "The culture " + languageCode + " code is not supported!" )) );
			}

			string sFile;
			string xLangKey;
			try {
				// Lookup order: exact code, then the first key sharing the two-letter prefix
				// ("de-AT" may resolve to "de-DE"), then the default code.
				sFile = _languageFiles[ languageCode ];
			} catch {
				// first two chars dont match (language)
				foreach ( KeyValuePair<string,string> pair in _languageFiles ) {
					xLangKey = pair.Key;
					if ( xLangKey.StartsWith ( languageCode.Substring ( 0, 2 ) )
							) {
						languageCode = xLangKey;
						break;
					}
				}
				if ( !_languageFiles.ContainsKey ( languageCode ) ) {
					languageCode = defaultLanguageCode;
				}

				// If the default file is not registered either, this throws KeyNotFoundException.
				sFile = _languageFiles[ languageCode ];
			}

			if ( !(bool)DesignerProperties.IsInDesignModeProperty.GetMetadata ( typeof ( DependencyObject ) ).DefaultValue ) {
				// LanguageStrings = dynamic resource @Language
				try {
					( ( XmlDataProvider )Application.Current.FindResource ( "Language" ) ).Source = new Uri ( sFile, UriKind.Absolute );
					// ^ note that dynamic resources are locked to be changed while you iterate through the collection that the resource references.
				} catch ( ResourceReferenceKeyNotFoundException ex ) {
					throw new Exception ( String.Format ( @"The language XmlDataProvider resource could not be resolved! Message: {0}", ex.Message ) );
				}
			}

			// This stores the resolved code, which can differ from the one requested.
			CurrentLanguageCode = languageCode;

			// Setting _languageStrings to null and setting _languageStrings again causes nasty errors
			if ( _languageStrings != null ) {
				// Clearing empties the old instance, so anyone still holding the previous
				// LanguageStrings reference sees an empty dictionary.
				_languageStrings.Clear ( );
			}
			_languageStrings = new Dictionary<string,string> ( );

			// the value of LanguageStrings must not be null: issue with populate items
			if ( !languageCode.Equals ( defaultLanguageCode ) ) {
				ReadLanguageIn ( _languageStrings, languageCode );
			}
			// the default language strings are read only once
			if ( !isDefaultLanguageReadIn ) {
				ReadLanguageIn ( _defaultLanguageStrings, defaultLanguageCode );
				isDefaultLanguageReadIn = true;
			}

			if ( !(bool)DesignerProperties.IsInDesignModeProperty.GetMetadata ( typeof ( DependencyObject ) ).DefaultValue ) {
				NotifyLanguageChanged ( );
			}
		}

		/// <summary>
		/// Merges general, assembly and matching device strings into one dictionary. A name present
		/// in two sources throws, because Add rejects duplicate keys.
		/// </summary>
		private void ReadLanguageIn ( Dictionary<string,string> oLanguageStrings, string strLanguageCode ) {
			XDocument xDocument;

			if ( _languageFiles.ContainsKey ( strLanguageCode ) ) {
				xDocument = XDocument.Load ( _languageFiles[ strLanguageCode ] );
				IEnumerable<XElement> elements;

				try {
					// Entries are grandchildren of the root LANG. Each value is the entry's first
					// attribute, whatever its name.
					elements = xDocument.Element ( "LANG" ).Elements ( ).Elements ( );
				} catch ( Exception ex ) {
					throw new Exception ( String.Format ( @"The given language data could not be loaded. Message: {0}", ex.Message ) );
				}

				foreach ( XElement element in elements ) {
					if ( oLanguageStrings != null ) {
						try {
							oLanguageStrings.Add ( element.Name.ToString ( ), element.FirstAttribute.Value.ToString ( ) );
						} catch ( Exception ex ) {
							throw new Exception ( String.Format ( @"The given language data could not be loaded. Message: {0}", ex.Message ) );
						}
					}
				}
			}

			// now read from resource file for assemblies
			if ( _languageFilesAssembly.ContainsKey ( strLanguageCode ) ) {
				xDocument = XDocument.Load ( _languageFilesAssembly[ strLanguageCode ] );
				IEnumerable<XElement> elements;

				try {
					elements = xDocument.Element ( "LANG" ).Elements ( ).Elements ( );
				} catch ( Exception ex ) {
					throw new Exception ( String.Format ( @"The given language data could not be loaded. Message: {0}", ex.Message ) );
				}

				foreach ( XElement element in elements ) {
					if ( oLanguageStrings != null ) {
						try {
							oLanguageStrings.Add ( element.Name.ToString ( ), element.FirstAttribute.Value.ToString ( ) );
						} catch ( Exception ex ) {
							throw new Exception ( String.Format ( @"The given language data could not be loaded. Message: {0}", ex.Message ) );
						}
					}
				}
			}

			// read the device specific strings
			if ( !(bool)DesignerProperties.IsInDesignModeProperty.GetMetadata ( typeof ( DependencyObject ) ).DefaultValue ) {
				if ( oLanguageStrings != null ) {
					// for each device which language code is this
					foreach ( KeyValuePair<string,string> pair in _languageFilesDevice ) {
						if ( pair.Value.Equals ( strLanguageCode ) ) {
							ReadLanguageResourceDevice ( oLanguageStrings, pair.Key );
						}
					}
				}
			}
		}

		private void ReadLanguageResourceDevice ( Dictionary<string,string> oDictionary, string strPath ) {
			string name, value;
			XDocument xDocument;
			XElement xRoot;

			try {
				xDocument = XDocument.Load ( strPath );
				xRoot = xDocument.Element ( "Device" );

				if ( xRoot == null ) {
					// read device language resource file, but is not used
					return;
				}
			} catch ( Exception ex ) {
				Console.WriteLine ( "{0}", ex.Message );
				return;
			}

			// A device file counts only if the root's first attribute is "number".
			if ( !xRoot.FirstAttribute.Name.ToString ( ).Equals ( "number" ) ) {
				// read device language resource file, but version too old
				return;
			}

			string[] splitPath = strPath.Split ( '_' );
			if ( splitPath.Count ( ) < 3 ) {
				// unexpected file name
				return;
			}

			// The serial is the second-to-last underscore part of the full path, e.g.
			// "...\Device_123_de-DE.xml" gives "123". It must equal the "number" value.
			string serial = splitPath[ splitPath.Count ( ) - 2 ];
			if ( !xRoot.FirstAttribute.Value.ToString ( ).Equals ( serial ) ) {
				// this file is for another device
				return;
			}

			IEnumerable<XElement> myStringCollection;
			try {
				myStringCollection = xDocument.Element ( "Device" ).Elements ( ).Elements ( );
			} catch {
				// step out. Language/Language file is not supported by device. 
				return;
			}

			if ( myStringCollection != null ) {
				foreach ( XElement element in myStringCollection ) {
					try {
						name = element.Name.ToString ( );
						// Entries without a "Text" attribute are skipped. A duplicate name still
						// throws below.
						value = element.Attribute ( "Text" ).Value.ToString ( );
					} catch {
						continue;
					}

					try {
						oDictionary.Add ( name, value );
					} catch ( Exception ex ) {
						throw new Exception ( String.Format ( @"The given language data could not be loaded. Message: {0}", ex.Message ) );
					}
				}
			}
		}

		/// <summary>
		/// Returns the string for the given language-code.
		/// </summary>
		/// <param name="stringName">The String name.</param>
		/// <returns>The string corresponding to the key</returns>
		public string GetLocalizedString ( string stringName ) {
			// Lookup order is current language, then default, then a visible marker text instead
			// of an exception.
			if ( _languageStrings.ContainsKey ( stringName ) ) {
				return _languageStrings[ stringName ];
			}

			if ( _defaultLanguageStrings.ContainsKey ( stringName ) ) {
				return _defaultLanguageStrings[ stringName ];
			}

			return stringName + " Error: Translation not found!";
		}

		/// <summary>
		/// Calls LanguageChanged() delegate to notify the consumer that the language has been changed.
		/// Because consumer can also be created later, it is better to provide complete list
		/// </summary>
		public void NotifyLanguageChanged ( ) {
			LanguageUpdatedHandler handler = LanguageChanged;
			if ( handler != null ) {
				// The args carry an empty string. Listeners read the dictionaries from the handler
				// themselves.
				handler ( this, new LanguageUpdatedArgs ( "" ) );
			}
		}

		#endregion
	}
}
