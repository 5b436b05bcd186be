using System;
using System.Collections;
using System.Windows.Forms;
using Microsoft.Win32;
using System.Diagnostics;

using BelneVel.KRCModel;
using BelneVel.KRCModel.Commands;
using BelneVel.AxNewUserKeyBar;
using BelneVel.Loader;
using BelneVel.PlugIn.ParameterList;
using BelneVel.PlugIn.XEditor;

using InterOp.NewUserKeyBar;

using BelneVel.KRCModel.Robot;

namespace BelneVel.TechPackageServices
{
	#region class TechPackImpl

	/// <summary>
	/// Implementiert das Interface zur TechPackageVerwaltung
	/// </summary>
	public class TechPackImpl : ITechPackageManager
	{
		#region Member

		KRCModel.IKRCModel krcModel;
		KRCModel.Robot.IRobot robot;
		Loader.IPlugInLoader	plugInLoader;

		// Parameterliste, die vom Technologiepaket initialisiert wurde
		IParameterList	parameterList;

		// Zugriff auf Registrierungsinformationen
		RegistryKey techPackNode = null;

		// Zugriff auf das Technologiepaket
		ITechPackages techPackages;

		// der Name der aktuell eingestellten  K C
		string currentStatusKeyBarName;

		// der Name der aktuellen Technologie
		string currentTechnologieName;

		// hat OIC eine Initialisierung akzeptiert
		bool isInit;

		#endregion

		#region Properties

		// Referenz auf die Parameterliste, in der Technologieparameter bearbeitet werden
		IParameterList ParameterListView
		{
			get
			{
				// Looked up only once, so the handlers below are attached exactly once. Clearing
				// the field would attach them again.
				if (parameterList == null)
				{
					// Plugin der Parameterliste zurückgeben
					Loader.PlugInData data = plugInLoader.GetCurrentPlugIn(PlugIn.PlugInRole.ParameterList);

					// die Parameterliste muß nach dem Editor geladen werden
					// deshalb bei Bedarf Parameterliste zur Anzeige bringen
					if (data != null)
					{
						// Shown first if no display exists yet, using the current online
						// optimization state. Reading that state also loads the technology
						// plug-in.
						if (data.PlugInDisplay == null)
						{
							plugInLoader.ShowPlugIn(data, TechPackages.OnlineOptimization);
						}

						// Referenz auf die Parameterliste holen u. Event setzen
						parameterList = data.PlugInDisplay as IParameterList; 
						if (parameterList != null)
						{
							parameterList.CloseInlineForm     += new CloseInlineFormEventHandler(OnCloseInlineForm);
							parameterList.ParameterListChanged += new ParameterListChangedEventHandler(OnParameterListChanged);
						}

					}
				}

				return parameterList;
			}
		}

		// die von OIC verwendete Technologie
		ITechPackages TechPackages
		{
			get
			{
				// The cached instance returns early, which keeps the handlers below from being
				// added twice.
				if (techPackages != null) // wird bei jedem Zugriff auf das Plugin geprüft
				{
					return techPackages;
				}

				// evtl. von preview übernehmen
				if (plugInLoader == null)
				{
					plugInLoader = (IPlugInLoader)krcModel.GetService(typeof(IPlugInLoader));
				}

				// Plugin der Technologie zurückgeben
				Loader.PlugInData data = plugInLoader.GetPrimaryPlugIn(PlugIn.PlugInRole.Technology );
				// Callers treat null as "no technology plug-in" and skip their call.
				if (data == null)
				{
					return null;
				}

				// Technologiepaket soll angezeigt werden
				if (data.PlugIn == null)
				{
					// Showing the plug-in creates its instance, which data.PlugIn then holds.
					plugInLoader.ShowPlugIn(data);
				}

				// Technologiepaket importieren
				techPackages = data.PlugIn as ITechPackages;
				// If the cast fails, the field stays null and the next access tries again.
				if (techPackages != null)
				{
					techPackages.InlineFormClosed       += new InlineFormClosedEventHandler(RaiseInlineFormClosed);
					techPackages.InlineFormReady        += new InlineFormReadyEventHandler (RaiseInlineFormReady);
					techPackages.GetCurrentParams       += new BelneVel.PlugIn.XEditor.GetActualParamsEventHandler(OnGetActualParams);
					techPackages.HideParamList			+= new BelneVel.PlugIn.XEditor.HideParamListEventHandler  (OnHideParamList);
					techPackages.ShowParamList			+= new BelneVel.PlugIn.XEditor.ShowParamListEventHandler  (OnShowParamList);
					techPackages.OnlineOptimizationChanged  += new System.EventHandler(OnOnlineOptimizationChanged);
				}

				return techPackages;
			}
		}

		/// <summary>
		/// der Name der aktuellen K C Leiste wird aus SKB-Modulproc übergeben
		/// dieser entspricht dem User-Statuskeyleiste Format,
		/// bei den Tps kommen immer folgende Einträge per Default dazu:
		/// modul@folder;tps[typ;pos;gun]
		/// wobei z.B. 
		/// modul = Roboter.xsr (User-Statuskeyleiste)
		/// tps = ARCTECH_FRONIUS
		/// typ = EXTERNAL_YASKAWA
		/// pos = WIRE_FEEDER
		/// gun = TORCH_FRONIUS
		/// </summary>
		public string CurrentStatusKeyBar
		{
			get
			{
				return currentStatusKeyBarName;
			}
			set
			{
				try
				{
					// Compared against the stored name before the key bar runs, so the event
					// follows the requested value, not the name the key bar reports back.
					bool isChanged = (currentStatusKeyBarName != value);

                    AxNewUserKeyBar.AxNewUserKeyBar keyBar = (AxNewUserKeyBar.AxNewUserKeyBar)krcModel.Commands.UserKeyBar;

				    if (value != string.Empty)
				    {
				        keyBar.ModulProc(MODUL_PROC_ID.MPI_APPL_SUB, value);
				        // The stored name is what the key bar reports after the request, which may
				        // differ from the value passed in.
				        currentStatusKeyBarName = keyBar.LastRequestedKeyBar;
				    }
				    else
				    {
				        currentStatusKeyBarName = string.Empty;
				    }

				    if (currentStatusKeyBarName != string.Empty)
					{
						keyBar.Enabled = true;
					}
					else
					{
						keyBar.Enabled  = false;
					}

					// lokale Variable mit aktueller Technologie setzen
					// dies entspricht immer dem ersten String in der Statusleiste
					string[] parts = currentStatusKeyBarName.Split(';');
					// The technology event is raised here, before the key bar change event below.
					CurrentTechnologie =  parts[0].Trim();

					if (isChanged)
					{
						// Änderung des Property weiterleiten
						RaiseCurrentSKBNameChanged();
					}
				}
				catch (Exception exc)
				{
					// Errors are swallowed. A ModulProc may already have been sent while the
					// stored name and Enabled stay unchanged.
					if(TraceSwitches.General.TraceError)
					{
						Trace.Fail("TechPackImpl Set CurrentStatusKeyBar", exc.Message);
					}
				}
			}
		}


		// Event für das Ändern von CurrentStatusKeyBarName                  
		private EventHandler currentStatusKeyBarChangedEvent;
		public event EventHandler CurrentStatusKeyBarChanged
		{
			add
			{
				currentStatusKeyBarChangedEvent += value;
			}
			remove
			{
				currentStatusKeyBarChangedEvent -= value;
			}
		}
		private void RaiseCurrentSKBNameChanged()
		{
			if (currentStatusKeyBarChangedEvent != null)
			{
				// Event weiterleiten
				currentStatusKeyBarChangedEvent(this, EventArgs.Empty);
			}
		}



		// der Name der aktuellen Technologie ARCTECH_FRONIUS_MIG_BRAZING
		public string CurrentTechnologie
		{
			get
			{
				return currentTechnologieName;
			}
			set
			{ 
				if (currentTechnologieName != value)
				{
					currentTechnologieName = value;
			
					// Änderung an Handler Delegieren
					RaiseCurrentTPNameChanged();
				}
			}
		}

		// Event für das Ändern in der aktuellen Technologie                  
		private EventHandler currentTechnologieChangedEvent;
		public event EventHandler CurrentTechnologieChanged
		{
			add
			{
				currentTechnologieChangedEvent += value;
			}
			remove
			{
				currentTechnologieChangedEvent -= value;
			}
		}
		private void RaiseCurrentTPNameChanged()
		{
			if (currentTechnologieChangedEvent != null)
			{
				currentTechnologieChangedEvent(this, EventArgs.Empty);
			}
		}
		
		
		// die Registry, in der Core die Technologiepakete abgelegt sind
		RegistryKey RegTechPackNode
		{
			get
			{
				// Opened read-only on first use. If the key is missing, it stays null and is
				// opened again on every access.
				if (techPackNode == null)
				{
					techPackNode = Registry.LocalMachine.OpenSubKey("SOFTWARE\\LANDALIA Roboter GmbH\\LANDALIA BOF\\Customer Preferences\\LANDALIA\\Technology");
				}
				return techPackNode;
			}
		}

		string DefaultStatusKeyBar
		{
			get
			{
				string defaultKeyBar = string.Empty;
				// Read from the registry on every access, not cached. A missing "Default" value
				// yields the empty string.
				RegistryKey node = Registry.LocalMachine.OpenSubKey("SOFTWARE\\LANDALIA Roboter GmbH\\LANDALIA BOF\\Customer Preferences\\LANDALIA\\StatKeyBar");
				if (node != null)
				{
					defaultKeyBar = node.GetValue("Default", "").ToString();
					node.Close();
				}
				return defaultKeyBar;
			}
		}
		#endregion

		#region Construction
		/// <summary>
		/// The robot may be null because of the as-cast. The instance registers itself as
		/// ITechPackageManager on construction.
		/// </summary>
		public TechPackImpl(IKRCModel krcModel)
		{
			this.krcModel  = krcModel;
			this.robot = this.krcModel.GetService(typeof(IRobot)) as IRobot;

			// Service registrieren
			this.krcModel.AddService(typeof(ITechPackageManager), this);
		}
		#endregion

		#region Event- and Delegate-Handler
		#region Delegates der PlugIns

		/// <summary>
		/// Names of the packages started successfully since the last full unload.
		/// </summary>
		private ArrayList initializedTPs = new ArrayList();


		void OnCloseInlineForm(object sender, CloseInlineFormEventArgs ea)
		{
			// den aktuellen Technlogieeditor hat Vorrang
			if (TechPackages != null)
			{
				// OK accepts the form in the package, anything else cancels it.
				if (ea.OK == true )
				{
					TechPackages.AcceptInlineForm();
				}
				else
				{
					TechPackages.CancelInlineForm();
				}
			}
		}

		void OnParameterListChanged(object sender, ParameterListChangedEventArgs ea)
		{
			// den aktuellen Technlogieeditor hat Vorrang
			if (TechPackages != null)
			{
				TechPackages.ChangedParamList(ea.StructureList, ea.Handle);
			}
		}

		void OnShowParamList(object sender, ShowParamListEventArgs ea)
		{
			try
			{
				// Technologiepaket will Parameterliste in der SPS anzeigen

				// Setzt die ParameterListe in den Anzeigemodus
				if (ParameterListView != null)
				{
					// wenn die Anzeige nicht geklappt hat die Parameterliste schließen
					if (ParameterListView.ShowParamList(ea.FormatDescr, ea.Handle, this.OnlineOptimization) == false)
					{
						string structList = string.Empty;
						string handle     = ea.Handle;
						Trace.Fail("ShowParamList failed");
						ParameterListView.HideParamList(ref structList, ref handle, true);
					}
				}
			}
			catch (Exception exc)
			{
				Trace.Fail("ShowParamList failed", exc.Message);
			}
		}		

		void OnHideParamList(object sender, HideParamListEventArgs ea)
		{
			try
			{
				// Uses the field, not ParameterListView, so hiding never loads the parameter list.
				if (parameterList != null)
				{
					parameterList.HideParamList(ref ea.StructureList, ref ea.Handle, ea.Undo);
				}
			}
			catch (Exception exc)
			{
				Trace.Fail("HideParamList failed", exc.Message);
			}
		}

		void OnGetActualParams(object sender, GetActualParamsEventArgs ea)
		{
			try
			{
				// Uses the field, so no values are fetched while no parameter list is loaded.
				if (parameterList != null)
				{
					parameterList.GetActualParams(ref ea.StructureList, ref ea.Handle, ea.ChangedOnly);
				}
			}
			catch (Exception exc)
			{
				Trace.Fail("GetActualParams failed", exc.Message);
			}
		}

		#endregion
		#endregion

		#region Properties und Methodes für ITechPackageManager

		// ob die Parameteranpassung durch die technologiebezogene 
		// überwachung erfolgt 
		public bool OnlineOptimization
		{
			get
			{
				// Needs a loaded technology plug-in; TechPackages is not checked for null here or
				// in CanOnlineOptimize.
				return TechPackages.OnlineOptimization;
			}
			set
			{
				TechPackages.OnlineOptimization = value;
			}
		}

		// ob die Parameteranpassung durch die technologiebezogene 
		// überwachung aktiviert werden kann
		public bool CanOnlineOptimize
		{
			get
			{
				return TechPackages.CanOnlineOptimization;
			}
		}

		private EventHandler onlineOptimizationChangedEvent;
		public event EventHandler OnlineOptimizationChanged
		{
			add
			{
				onlineOptimizationChangedEvent += value;
			}
			remove
			{
				onlineOptimizationChangedEvent -= value;
			}
		}
		void OnOnlineOptimizationChanged(object sender, EventArgs ea)
		{
			// wenn Onlineoptimierung abgeschaltet dann Parameterliste schließen
			if ((TechPackages.OnlineOptimization == false) && (parameterList != null)  && ((Control)this.parameterList).Visible == true)
			{
				string structList = string.Empty;
				string handle     = string.Empty;
				this.ParameterListView.HideParamList(ref structList, ref handle, false);
			}

			if (onlineOptimizationChangedEvent != null)
			{
				// Änderung an Handler Delegieren
				onlineOptimizationChangedEvent(this, ea);
			}
		}


		// reinitialisiert alle Technologiepakete
		public void Init()
		{
			// in der Statuszeile muß der erste Teil erhalten bleiben
			bool doSendMessages = isInit;
            if (isInit == true)
			{
				// An open form is cancelled before the packages it belongs to are unloaded.
				this.CancelInlineForm();
				this.RemoveAll();
			}

            string[] enabledPacks = this.EnabledTPs;
            foreach (string tpName in enabledPacks)
			{
				if (this.Init(tpName) == true)
				{
					if (doSendMessages == true)
					{
						MessageHelper.SendInfo(Messages.TPInitialized, tpName);
					}
				}
				else
				{
					MessageHelper.SendInfo(Messages.TPInitializationFailed, tpName);
				}
			}

			// Set even if every package failed to start, so the next call unloads first.
			isInit = true;
			// Runs last, after the packages have been started.
			this.InitUserStatKeyBar();
		}

		public bool Init(string tpName)	// liefert nur true (gestartet) of false (nicht gestartet) zurück
		{
			// das Technologiepaket instanzieren u. aktivieren
			if (TechPackages != null)
			{
				// Bildschirmobjekt übergeben
                object ocx = ((AxNewUserKeyBar.AxNewUserKeyBar)krcModel.Commands.UserKeyBar).GetOcx();

                // LaunchTP starten
				bool ergebnis = TechPackages.InitTechPack(tpName, ref ocx);
				if (ergebnis == true)
				{
                    // speichern, welche TPs erfolgreich gestartet worden sind
                    if (tpName == string.Empty)
                    {
                        // alle TPs wurden gelöst
                        this.isInit = false;
                        // Every package started before gets EnableTPModulProcs with enable true,
                        // and then the list is emptied.
                        foreach (string name in initializedTPs)
                        {
                            // da Core beim Löschen der TPs ModulProcs ausgeschaltet hat,
                            // hier wieder einschalten
                            this.EnableTPModulProcs(name, true);
                        }
                        initializedTPs.Clear();
                    }
                    else
                    {
                        // nur zu erfolgreich gestartenten TPs hinzufügen
                        this.initializedTPs.Add(tpName);
                        // da Core beim Starten der TPs ModulProcs einschaltet,
                        // hier ausschalten
                        this.EnableTPModulProcs(tpName, false);
                    }
				}

				return ergebnis;
			}
			return false;
		}

		void InitUserStatKeyBar()
		{
            AxNewUserKeyBar.AxNewUserKeyBar keyBar = (AxNewUserKeyBar.AxNewUserKeyBar)krcModel.Commands.UserKeyBar;

			// A bar already requested on the key bar is kept over the registry default.
			if (keyBar.LastRequestedKeyBar != null && keyBar.LastRequestedKeyBar != string.Empty) 
			{
				this.CurrentStatusKeyBar = keyBar.LastRequestedKeyBar;
			}
			else
			{
				keyBar.Enabled = DefaultStatusKeyBar != string.Empty;
				this.CurrentStatusKeyBar = DefaultStatusKeyBar;
			}

		}

		// führt einen Befehl der User-Statuskeyleiste aus,
		// unbekannte Befehle setzen die aktuelle Statuskeyleiste
		internal void InvokeUserStatKeyBarCmd(ModulProcIdentifyer mp)
		{
			AxNewUserKeyBar.AxNewUserKeyBar keyBar = (AxNewUserKeyBar.AxNewUserKeyBar)krcModel.Commands.UserKeyBar;

			try
			{
				// IDs 0 to 7, 10 and 12 go to the key bar unchanged. Any other ID treats ParamList
				// as the name of the new status key bar.
				switch (mp.ProcID)
				{
					case 0:
					case 1:
					case 2:
					case 3:
					case 4:
					case 5:
					case 6:
					case 7:
					case 10:
					case 12:
						keyBar.ModulProc((MODUL_PROC_ID)mp.ProcID, mp.ParamList);
						break;
					default:
						this.CurrentStatusKeyBar = mp.ParamList;
						break;
				}
			}
			catch (Exception)
			{
			}
		}

        // alle Technologiepakete im Output-Core entladen
		public void RemoveAll()
		{
			// alle Technologiepakete deaktivieren
			this.Init(string.Empty);
		}

        // Liste der in der Registry vorhanden Technologiepakete
        // als String Array. Es kann so ueberprueft werden, ob ein
        // bestimmtes Technologiepaket registriert oder nicht ist
        // Anmerkung: Hier wird die Aktivierungsmarkierung nicht
        // abgefragt, sondern lediglich, ob ein Eintrag mit diesem Namen
        // vorhanden ist.
		public string[] AvailableTPs
		{
			get
			{
				// Empty when the registry key is missing.
				string[] allTPs = new string[] {};

				if (RegTechPackNode != null)
				{
					allTPs = RegTechPackNode.GetValueNames();

					// alle Namen in Großbuchstaben umwandeln
					for (int i = 0; i < allTPs.Length; ++i)
					{
						// Names are trimmed and upper-cased, e.g. " arctech " becomes "ARCTECH".
						allTPs[i] = allTPs[i].Trim().ToUpper();
					}
				}

				return allTPs;
			}
		}

        // Liste der aktiven Technologiepakete
        // als String Array
		public string[] EnabledTPs
		{
			get
			{
				string[] allTPs = AvailableTPs;

				// nur aktive zurückgeben
				ArrayList tps = new ArrayList(allTPs.Length);
				// Keeps the registry order, so packages start in that order.
				for (int i = 0; i < allTPs.Length; ++i)
				{
					if (IsEnabled(allTPs[i]) == true)
					{
						tps.Add(allTPs[i]);
					}

				}

				return (string[])tps.ToArray(typeof(string));
			}
		}

		// prüft, ob das angegebene Technologiepaket aktiviert
		// ist.
		public bool IsEnabled(string tpName)
		{
			// The registry value must be a DWORD, otherwise the cast throws. Windows matches value
			// names case-insensitively, so upper-cased names still find their value.
			return tpName != string.Empty &&
				RegTechPackNode != null &&
				((int)RegTechPackNode.GetValue(tpName) > 0);
		}

		// führt den angegebenen Befehl im Technologiepaket aus
		public void Invoke(CommandIdentifyer cmd)
		{
			if (TechPackages != null)
			{
				TechPackages.Invoke(cmd);
			}
		}

		// fügt einen Befehl zum Technologiepaket mit der angegebenen Kopfzeile am aktuellen Zeileneditor hinzu
		public void InsertCmd(string modul, string tpCommand, string subCommand, bool closeOldForm)
		{
			if (TechPackages != null)
			{
				TechPackages.InsertCmd(modul, tpCommand, subCommand, closeOldForm);
			}
		}

		// Steuert das aktive Technologiepaket, die Eingabemaske, die gerade bearbeitet wird, abzubrechen
		public void CancelInlineForm()
		{
			if (TechPackages != null)
			{
				TechPackages.CancelInlineForm();
			}
		}

		// Steuert das aktive Technologiepaket, die Eingabemaske, die gerade bearbeitet wird, zu akzeptieren
		public void AcceptInlineForm()
		{
			if (TechPackages != null)
			{
				TechPackages.AcceptInlineForm();
			}
		}

		// übernimmt die Positionswerte und Parameter aus der Roboterkteuerung in den aktuellen Editor
		public void TouchUp(string pos, short pointParam )
		{
			if (TechPackages != null)
			{
				TechPackages.TouchUp(pos, pointParam);
			}
		}

		// erfragt aus KRC-Treiber alle in ihrem System vorhandenen Kommandos
		// die Kommandos sind nach weiteren Informationen abzufragen
		// Diese Funktion ist für die Bedienung unnötig, wird aber trotzdem implementiert
		public string[] GetCommandList(string tpName, string group)
		{
			string[] cmds = new string[] {};
			if (TechPackages != null)
			{
				string allTPCommands = TechPackages.GetCommandList(tpName, group); // ist ein aneinandergereihter CRLF-String
				cmds = allTPCommands.Split(new string[] { "\r\n" }, StringSplitOptions.None);
			}
			return cmds;
		}

		// sind die Technologieparameter in der Parameterliste geändert worden, dann Zeilenformatierung aktualisieren
		public void ChangedParamList(string structureList, string handle)
		{
			if (TechPackages != null)
			{
				// die geänderten Parameter zur Seite geben
				TechPackages.ChangedParamList(structureList, handle);
			}
		}



		// Event für InlineFormClosed
		private InlineFormClosedEventHandler inlineFormClosedEvent;
		public event InlineFormClosedEventHandler InlineFormClosed
		{
			add
			{
				inlineFormClosedEvent += value;
			}
			remove
			{
				inlineFormClosedEvent -= value;
			}
		}
		void RaiseInlineFormClosed(object sender, InlineFormClosedEventArgs ea)
		{
			if (inlineFormClosedEvent != null)
			{
				inlineFormClosedEvent(this, ea);
			}
		}

		// Event für InlineFormReady
		private InlineFormReadyEventHandler inlineFormReadyEvent;
		public event InlineFormReadyEventHandler  InlineFormReady
		{
			add
			{
				inlineFormReadyEvent += value;
			}
			remove
			{
				inlineFormReadyEvent -= value;
			}
		}
		void RaiseInlineFormReady(object sender, InlineFormReadyEventArgs ea)
		{
			if (inlineFormReadyEvent != null)
			{
				inlineFormReadyEvent(this, ea);
			}
		}

		// aktiviert/deaktiviert die ModulProcs aus der Registry                  
		private void EnableTPModulProcs(string tpName, bool enable)
		{
			try
			{
				if (this.RegTechPackNode == null)
				{
					return;
				}

				// A missing TPMP subkey or missing value for the package throws and is swallowed,
				// so no ModulProc changes.
				string tpModulProcsString;
				using (RegistryKey regTPMPNode = this.RegTechPackNode.OpenSubKey("TPMP"))
				{
					// entweder nur Namen oder Namen mit Parametern
					tpModulProcsString = regTPMPNode.GetValue(tpName).ToString();
				}

				// The value is a ';'-separated list of "name|number" entries.
				string[] tpModulProcs = tpModulProcsString.Split(';');

				foreach (string modulProc in tpModulProcs)
				{
					this.EnableModulProc(modulProc, enable);
				}
			}
			catch(Exception)
			{
			}
		}

        private void EnableModulProc(string identifier, bool enable)
        {
            string[] parts = identifier.Split('|');

            // Entries without exactly one '|' are ignored, e.g. "PROC|2" becomes name "PROC" with
            // number 2. A non-numeric number throws and stops the remaining entries.
            if (parts.Length == 2)
            {
                this.krcModel.Commands.EnableModulProc(this, new EnableModulProcEventArgs(parts[0], short.Parse(parts[1]), enable));
            }
        }
		#endregion
	}
	#endregion  
}
