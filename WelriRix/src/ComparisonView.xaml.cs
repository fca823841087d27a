/*
 * Lets the user pick two devices, each into its own slot, and shows their parameter differences
 * side by side. A slot is filled through a selection dialog, by dropping a tree item on a slot
 * label, or by the constructor. The start button checks the pair and flattens each device tree
 * into a pre-order list. It then merge-joins the two lists into pairs of compared objects and
 * hands that list to a new ComparisonContentView inside the scroll viewer. ModelChanged
 * notifications re-check both selections against the model on the UI thread. Closing detaches the
 * model handler and removes the view from the main window's document area.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Data;
using AvalonDock;
using Visiblox.Charts;
using System.Threading;
using System.Windows.Threading;

using GartarioWCFLibrary.Model;

namespace WelriRix
{
	public partial class ComparisonView : DocumentContent // not XAML Window
	{
		/// <summary>
		/// Selection slots 1 and 2, filled by SetSelection and reset to null by
		/// UpdateSubDeviceEntries when the model no longer returns the same device for its
		/// location.
		/// </summary>
		private Device m_oDevice1 = null;
		private Device m_oDevice2 = null;
		/// <summary>
		/// Set only by the start button, and cleared again on closing so the scroll viewer releases
		/// it.
		/// </summary>
		private ComparisonContentView currentComparisonContentView = null;
        public ComparisonContentView CurrentComparisonContentView { get { return currentComparisonContentView; } }

		/// <summary>
		/// One row of the comparison; either element is null when the object exists on only one
		/// side.
		/// </summary>
		public struct ComparedObjectStruct
		{
			public object ComparedElement1;
			public object ComparedElement2;

			public ComparedObjectStruct(object myFirstElement, object mySecondElement)
			{
				ComparedElement1 = myFirstElement;
				ComparedElement2 = mySecondElement;
			}
		}
		/// <summary>
		/// Result of MergeFlatLists, in the same link order as the flat lists. It is cleared before
		/// each run and passed by reference to ComparisonContentView.
		/// </summary>
		private List<ComparedObjectStruct> myMergedFlatSubDeviceList = new List<ComparedObjectStruct>();

		public ComparisonView()
		{
			this.InitializeComponent();
			this.BuildComparisonView();
		}

		/// <summary>
		/// Preselects slot 1 with the given device; a null device leaves both slots empty.
		/// </summary>
		public ComparisonView(Device oDevice)
		{
			this.InitializeComponent();
			if (oDevice != null)
			{
				this.SetSelection(oDevice, 1);
			}
			this.BuildComparisonView();
		}

		/// <summary>
		/// Subscriptions made here are undone in ComparisonView_Closing, so every constructor must
		/// go through this method exactly once.
		/// </summary>
		private void BuildComparisonView()
		{
			App.MyModelAccess.ModelChanged += new EventHandler(ModelAccess_ModelChanged);
			this.Closing += new EventHandler<System.ComponentModel.CancelEventArgs>(ComparisonView_Closing);
		}

		/// <summary>
		/// Unhooking ModelChanged first stops the model from calling into a view that is being torn
		/// down. The view is then removed from DocumentArea and a full collection is forced. Any
		/// exception is only written to the console.
		/// </summary>
		private void ComparisonView_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			App.MyModelAccess.ModelChanged -= new EventHandler(ModelAccess_ModelChanged);
			this.Closing -= new EventHandler<System.ComponentModel.CancelEventArgs>(ComparisonView_Closing);
			ComparisonView oMyView = sender as ComparisonView;
			try
			{
				this.ComparisonScrollViewer.Content = null;
				this.currentComparisonContentView = null;
				((WelriRixMainWindow)Application.Current.MainWindow).DocumentArea.Items.Remove(oMyView);
				GC.Collect();
				GC.WaitForPendingFinalizers();
				GC.Collect();
			}
			catch (Exception myException)
			{
				Console.WriteLine("WPFClient: ComparisonView Closing Exception" + myException.ToString());
			}
		}

		/// <summary>
		/// Only the listed strInfo texts trigger a refresh. The location list is reloaded first,
		/// because SetSelection reads it when a selection survives.
		/// </summary>
		private void ModelAccess_ModelChanged(object sender, EventArgs myEventArgs)
		{
			GartarioWCFLibrary.ExternalController.ModelAccess.MyEventArgs e = myEventArgs as GartarioWCFLibrary.ExternalController.ModelAccess.MyEventArgs;
			if (e.strInfo == "Disconnect from Server" ||
				e.strInfo == "Port added" ||
				e.strInfo == "Port removed" ||
				e.strInfo == "SubDevice refreshed" ||
				e.strInfo == "SubDevice Clear Flags changed")
			{
				// get LocationList
				App.MyModelAccess.GetLocationList();

				// update SubDevice entries
				Thread myThread = new Thread(delegate()
					{
						// Invoke blocks the helper thread until UpdateSubDeviceEntries has run on
						// the UI thread, because it touches labels owned by that thread.
						this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(UpdateSubDeviceEntries));
					});
				myThread.Name = "WPFClient:ComparisonView - Update SubDevices";
				myThread.Start();
			}
		}

		/// <summary>
		/// Refreshes both slots first, so a device removed from the model counts as missing. The
		/// checks run in order: both slots set, then same group sub device link (same type), then a
		/// non-empty first sub device on each side. Each failure shows a modal notification instead
		/// of a comparison.
		/// </summary>
		private void ComparisonStartButton_Click(object sender, RoutedEventArgs e)
		{
			// update the devices
			this.UpdateSubDeviceEntries();

			if (this.m_oDevice1 != null && this.m_oDevice2 != null)
			{
				// check type
				if (App.MyModelAccess.GetGroupSubDevice(m_oDevice1.strLocation, m_oDevice1.oFirstSubDevice.oLink).oLink.Equals(App.MyModelAccess.GetGroupSubDevice(m_oDevice2.strLocation, m_oDevice2.oFirstSubDevice.oLink).oLink))
				{
					// Wait cursor
					Mouse.SetCursor(Cursors.Wait);

					//
					// check emptyness
					if (this.m_oDevice1.oFirstSubDevice.listGroupParamAssembly.Count == 0)
					{
						NotificationWindow oNotificationWindow = new NotificationWindow("NotificationWindowComparisonPartnerEmpty", false, false, true, Brushes.Gold);
						oNotificationWindow.Owner = System.Windows.Application.Current.MainWindow;
						oNotificationWindow.ShowDialog();
					}
					else if (this.m_oDevice2.oFirstSubDevice.listGroupParamAssembly.Count == 0)
					{
						NotificationWindow oNotificationWindow = new NotificationWindow("NotificationWindowComparisonPartnerEmpty", false, false, true, Brushes.Gold);
						oNotificationWindow.Owner = System.Windows.Application.Current.MainWindow;
						oNotificationWindow.ShowDialog();
					}
					else
					{
						//
						// build up new flat subDevice list
						this.myMergedFlatSubDeviceList.Clear();
						// Both flat lists come from the same tree walk, so their entries are in
						// matching link order, as the merge needs.
						List<object> myFlatList1 = this.BuildFlatListFromDevice(this.m_oDevice1);
						List<object> myFlatList2 = this.BuildFlatListFromDevice(this.m_oDevice2);
						this.MergeFlatLists(myFlatList1, myFlatList2);

						// start ComparisonContentView
						this.ComparisonScrollViewer.Content = null;
						this.currentComparisonContentView = null;
						// A fresh content view is built for every run; the previous one was
						// dropped from the scroll viewer just before.
						this.currentComparisonContentView = new ComparisonContentView(this.m_oDevice1, this.m_oDevice2, this.myMergedFlatSubDeviceList, this);
						this.ComparisonScrollViewer.Content = this.currentComparisonContentView;
						myFlatList1 = null;
						myFlatList2 = null;
					}
					// Standard cursor
					Mouse.SetCursor(Cursors.Arrow);
				}
				else
				{
					NotificationWindow oNotificationWindow = new NotificationWindow("NotificationWindowComparisonPartnerTypeDifferent", false, false, true, Brushes.Gold);
					oNotificationWindow.Owner = System.Windows.Application.Current.MainWindow;
					oNotificationWindow.ShowDialog();
				}
			}
			else
			{
				NotificationWindow oNotificationWindow = new NotificationWindow("NotificationWindowComparisonPartnerMissing", false, false, true, Brushes.Gold);
				oNotificationWindow.Owner = System.Windows.Application.Current.MainWindow;
				oNotificationWindow.ShowDialog();
			}
		}

		/// <summary>
		/// Walks the device tree depth-first and adds each container before its children:
		/// GroupSubDevice, SubDevice, GroupParamAssembly, ParamAssembly, then Param. A Param is
		/// kept only when bActualValue is false and it is not internal, unless
		/// ShowAllParamsDebugSwitch is on. Containers are added up front and removed again when
		/// nothing kept lies below them. A ParamAssembly whose only Param is internal therefore
		/// leaves no trace. Returns null for a null device or one without group sub devices.
		/// </summary>
		private List<object> BuildFlatListFromDevice(Device oDevice)
		{
			List<object> oReturnList = new List<object>();

			if (oDevice != null && oDevice.listGroupSubDevice.Count != 0)
			{
				// browse all objects
				foreach (GroupSubDevice oGroupSubDevice in oDevice.listGroupSubDevice)
				{
					// Each level has its own flag, and a kept Param sets all four, so one visible
					// Param keeps its whole ancestor chain.
					bool bIsGroupSubDeviceEntryUsed = false;
					oReturnList.Add(oGroupSubDevice);
					foreach (SubDevice oSubDevice in oGroupSubDevice.listSubDevice)
					{
						bool bIsSubDeviceEntryUsed = false;
						oReturnList.Add(oSubDevice);
						foreach (GroupParamAssembly oGroupParamAssembly in oSubDevice.listGroupParamAssembly)
						{
							bool bIsGroupParamAssemblyEntryUsed = false;
							oReturnList.Add(oGroupParamAssembly);
							foreach (ParamAssembly oParamAssembly in oGroupParamAssembly.listParamAssembly)
							{
								bool bIsParamAssemblyEntryUsed = false;
								oReturnList.Add(oParamAssembly);
								foreach (Param oParam in oParamAssembly.listParam)
								{
									if (oParam.oProperty.bActualValue == false)
									{
										if (App.ShowAllParamsDebugSwitch == true || oParam.oProperty.bInternal == false)
										{
											oReturnList.Add(oParam);
											bIsParamAssemblyEntryUsed = true;
											bIsGroupParamAssemblyEntryUsed = true;
											bIsSubDeviceEntryUsed = true;
											bIsGroupSubDeviceEntryUsed = true;
										}
									}
								}
								if (bIsParamAssemblyEntryUsed == false)
								{
									oReturnList.Remove(oParamAssembly);
								}
							}
							if (bIsGroupParamAssemblyEntryUsed == false)
							{
								oReturnList.Remove(oGroupParamAssembly);
							}
						}
						if (bIsSubDeviceEntryUsed == false)
						{
							oReturnList.Remove(oSubDevice);
						}
					}
					if (bIsGroupSubDeviceEntryUsed == false)
					{
						oReturnList.Remove(oGroupSubDevice);
					}
				}
				return oReturnList;
			}
			else
			{
				return null;
			}
		}

		/// <summary>
		/// Marks differences with 1 in one state array per list, then emits the marked rows. Pass
		/// one merge-joins only the Params by link: equal links with unequal values mark both
		/// sides. A link found on one side only marks that entry. MergePart then lifts the marks to
		/// every ancestor container. Pass two merge-joins all entries and adds a row wherever
		/// either side is marked. Example: list1 has Params A and B, list2 has A and C, with
		/// A&lt;B&lt;C. A has equal values, B&lt;C marks B, and once list1 runs out C is marked.
		/// </summary>
		private void MergeFlatLists(List<object> myFlatList1, List<object> myFlatList2)
		{
			int[] aunState1 = new int[myFlatList1.Count];
			int[] aunState2 = new int[myFlatList2.Count];
			int unIndex1 = 0;
			int unIndex2 = 0;
			while (unIndex1 < myFlatList1.Count || unIndex2 < myFlatList2.Count)
			{
				if (unIndex1 >= myFlatList1.Count)
				{
					// rest of list2
					if (myFlatList2[unIndex2].GetType().Name.Equals("Param"))
					{
						aunState2[unIndex2] = 1;
					}
					++unIndex2;
				}
				else if (unIndex2 >= myFlatList2.Count)
				{
					// rest of list1
					if (myFlatList1[unIndex1].GetType().Name.Equals("Param"))
					{
						aunState1[unIndex1] = 1;
					}
					++unIndex1;
				}
				else
				{
					// Non-Param entries are stepped over on list1 first, then on list2, so that
					// both indexes rest on Params before links are compared.
					if (!myFlatList1[unIndex1].GetType().Name.Equals("Param"))
					{
						++unIndex1;
					}
					else
					{
						if (!myFlatList2[unIndex2].GetType().Name.Equals("Param"))
						{
							++unIndex2;
						}
						else
						{
							// compare the params
							if (((Param)myFlatList1[unIndex1]).oLink.Equals(((Param)myFlatList2[unIndex2]).oLink))
							{
								// compare the values
								if (myFlatList1[unIndex1].GetType().Name.Equals("Param") && !((Param)myFlatList1[unIndex1]).EqualsValue(((Param)myFlatList2[unIndex2])))
								{
									aunState1[unIndex1] = 1;
									aunState2[unIndex2] = 1;
								}
								++unIndex1;
								++unIndex2;
							}
							else if (((Param)myFlatList1[unIndex1]).oLink < ((Param)myFlatList2[unIndex2]).oLink)
							{
								if (myFlatList1[unIndex1].GetType().Name.Equals("Param"))
								{
									aunState1[unIndex1] = 1;
								}
								++unIndex1;
							}
							else
							{
								if (myFlatList2[unIndex2].GetType().Name.Equals("Param"))
								{
									aunState2[unIndex2] = 1;
								}
								++unIndex2;
							}
						}
					}
				}
			}

			// merge state lists to let all folders browse to the param level
			MergePart(myFlatList1, aunState1);
			MergePart(myFlatList2, aunState2);


			// merge the lists
			// compare all params and add to a new list
			unIndex1 = 0;
			unIndex2 = 0;
			while (unIndex1 < myFlatList1.Count || unIndex2 < myFlatList2.Count)
			{
				if (unIndex1 >= myFlatList1.Count)
				{
					// rest of list2
					if (aunState2[unIndex2] != 0)
					{
						this.myMergedFlatSubDeviceList.Add(new ComparedObjectStruct(null, myFlatList2[unIndex2]));
					}
					++unIndex2;
				}
				else if (unIndex2 >= myFlatList2.Count)
				{
					// rest of list
					if (aunState1[unIndex1] != 0)
					{
						this.myMergedFlatSubDeviceList.Add(new ComparedObjectStruct(myFlatList1[unIndex1], null));
					}
					++unIndex1;
				}
				else
				{
					// get object links
					Link oLink1;
					Link oLink2;
					// Any type outside the five tree levels gets a default Link for comparison.
					switch (myFlatList1[unIndex1].GetType().Name)
					{
						case "GroupSubDevice": oLink1 = ((GroupSubDevice)myFlatList1[unIndex1]).oLink; break;
						case "SubDevice": oLink1 = ((SubDevice)myFlatList1[unIndex1]).oLink; break;
						case "GroupParamAssembly": oLink1 = ((GroupParamAssembly)myFlatList1[unIndex1]).oLink; break;
						case "ParamAssembly": oLink1 = ((ParamAssembly)myFlatList1[unIndex1]).oLink; break;
						case "Param": oLink1 = ((Param)myFlatList1[unIndex1]).oLink; break;
						default: oLink1 = new Link(); break;
					}
					switch (myFlatList2[unIndex2].GetType().Name)
					{
						case "GroupSubDevice": oLink2 = ((GroupSubDevice)myFlatList2[unIndex2]).oLink; break;
						case "SubDevice": oLink2 = ((SubDevice)myFlatList2[unIndex2]).oLink; break;
						case "GroupParamAssembly": oLink2 = ((GroupParamAssembly)myFlatList2[unIndex2]).oLink; break;
						case "ParamAssembly": oLink2 = ((ParamAssembly)myFlatList2[unIndex2]).oLink; break;
						case "Param": oLink2 = ((Param)myFlatList2[unIndex2]).oLink; break;
						default: oLink2 = new Link(); break;
					}

					// A row is emitted when either side is marked, so a Param that differs only on
					// the right still shows its left partner.
					if (oLink1.Equals(oLink2))
					{
						// compare the values
						if (aunState1[unIndex1] != 0 || aunState2[unIndex2] != 0)
						{
							this.myMergedFlatSubDeviceList.Add(new ComparedObjectStruct(myFlatList1[unIndex1], myFlatList2[unIndex2]));
						}
						++unIndex1;
						++unIndex2;
					}
					else if (oLink1 < oLink2)
					{
						if (aunState1[unIndex1] != 0)
						{
							this.myMergedFlatSubDeviceList.Add(new ComparedObjectStruct(myFlatList1[unIndex1], null));
						}
						++unIndex1;
					}
					else
					{
						if (aunState2[unIndex2] != 0)
						{
							this.myMergedFlatSubDeviceList.Add(new ComparedObjectStruct(null, myFlatList2[unIndex2]));
						}
						++unIndex2;
					}
				}
			}
		}

        // merge state lists to let all folders browse to the param level
        private void MergePart(List<object> myFlatList, int[] aunStateList)
		{
			// param level
			for (int unIndex = myFlatList.Count - 1; unIndex >= 0; --unIndex)
			{
				// Runs from the end backwards, so child containers are marked before their parents
				// are examined. For each container it scans forward over entries of the next level
				// down and stops at the first marked child. It also stops at the first next-level
				// entry whose link is not a child of this container. Entries of other levels are
				// skipped. Example: ParamAssembly P is followed by Params p1 (unmarked) and p2
				// (marked), both children of P, so P is marked.
				Link oLink;
				switch (myFlatList[unIndex].GetType().Name)
				{
					case "GroupSubDevice":
						oLink = ((GroupSubDevice)myFlatList[unIndex]).oLink;
						for (int unSearchIndex = unIndex + 1; unSearchIndex < myFlatList.Count; ++unSearchIndex)
						{
							if (myFlatList[unSearchIndex].GetType().Name.Equals("SubDevice"))
							{
								// A next-level entry outside this container means the pre-order
								// list has left its subtree, so the scan ends.
								if (((SubDevice)myFlatList[unSearchIndex]).oLink.IsParrantLink(oLink) == true)
								{
									if (aunStateList[unSearchIndex] != 0)
									{
										aunStateList[unIndex] = 1;
										break;
									}
								}
								else
								{
									break;
								}
							}
						}
						break;
					case "SubDevice":
						oLink = ((SubDevice)myFlatList[unIndex]).oLink;
						for (int unSearchIndex = unIndex + 1; unSearchIndex < myFlatList.Count; ++unSearchIndex)
						{
							if (myFlatList[unSearchIndex].GetType().Name.Equals("GroupParamAssembly"))
							{
								if (((GroupParamAssembly)myFlatList[unSearchIndex]).oLink.IsParrantLink(oLink) == true)
								{
									if (aunStateList[unSearchIndex] != 0)
									{
										aunStateList[unIndex] = 1;
										break;
									}
								}
								else
								{
									break;
								}
							}
						}
						break;
					case "GroupParamAssembly":
						oLink = ((GroupParamAssembly)myFlatList[unIndex]).oLink;
						for (int unSearchIndex = unIndex + 1; unSearchIndex < myFlatList.Count; ++unSearchIndex)
						{
							if (myFlatList[unSearchIndex].GetType().Name.Equals("ParamAssembly"))
							{
								if (((ParamAssembly)myFlatList[unSearchIndex]).oLink.IsParrantLink(oLink) == true)
								{
									if (aunStateList[unSearchIndex] != 0)
									{
										aunStateList[unIndex] = 1;
										break;
									}
								}
								else
								{
									break;
								}
							}
						}
						break;
					case "ParamAssembly":
						oLink = ((ParamAssembly)myFlatList[unIndex]).oLink;
						for (int unSearchIndex = unIndex + 1; unSearchIndex < myFlatList.Count; ++unSearchIndex)
						{
							if (myFlatList[unSearchIndex].GetType().Name.Equals("Param"))
							{
								if (((Param)myFlatList[unSearchIndex]).oLink.IsParrantLink(oLink) == true)
								{
									if (aunStateList[unSearchIndex] != 0)
									{
										aunStateList[unIndex] = 1;
										break;
									}
								}
								else
								{
									break;
								}
							}
						}
						break;
				}
			}
		}

		/// <summary>
		/// Opens the modal selection dialog for slot 1; the dialog is given this view and the slot
		/// number.
		/// </summary>
		private void ComparisonSelectButton1_Click(object sender, RoutedEventArgs e)
		{
			ComparisonSelectionWindow oComparisonSelectionWindow = new ComparisonSelectionWindow(this, 1);
			oComparisonSelectionWindow.SetBinding(ComparisonSelectionWindow.TitleProperty, WelriRix.Language.LanguageHelper.GetTranslatorBinding("ComparisonSelectionWindowTitle1"));
			oComparisonSelectionWindow.Owner = System.Windows.Window.GetWindow(this);
			oComparisonSelectionWindow.ShowDialog();
		}

		/// <summary>
		/// Same as the slot 1 button, for slot 2 with its own title text.
		/// </summary>
		private void ComparisonSelectButton2_Click(object sender, RoutedEventArgs e)
		{
			ComparisonSelectionWindow oComparisonSelectionWindow = new ComparisonSelectionWindow(this, 2);
			oComparisonSelectionWindow.SetBinding(ComparisonSelectionWindow.TitleProperty, WelriRix.Language.LanguageHelper.GetTranslatorBinding("ComparisonSelectionWindowTitle2"));
			oComparisonSelectionWindow.Owner = System.Windows.Window.GetWindow(this);
			oComparisonSelectionWindow.ShowDialog();
		}

		/// <summary>
		/// Looks up the Param whose link combines the first sub device's link with the fixed id
		/// shown, and returns its value as a string. Returns an empty string when the device, its
		/// first sub device or that Param is missing. The lookup runs twice, once as a null test
		/// and once for the value.
		/// </summary>
		public string GetDeviceUnitName(Device oDevice)
		{
			if (oDevice != null && oDevice.oFirstSubDevice != null)
			{
				// device unit name with id x_x_0_0_11 in first group sub device
				string strDeviceUnitName = "";
				if (App.MyModelAccess.GetParam(oDevice.strLocation, new Link(oDevice.oFirstSubDevice.oLink, "x_x_0_0_11")) != null)
				{
					strDeviceUnitName = App.MyModelAccess.GetParam(oDevice.strLocation, new Link(oDevice.oFirstSubDevice.oLink, "x_x_0_0_11")).ValueToStringConverter(true);
				}
				return strDeviceUnitName;
			}
			else
			{
				return "";
			}
		}

		/// <summary>
		/// Uses the device's own name when it is non-empty, otherwise the localized firmware
		/// resource, and "?" when there is no firmware either.
		/// </summary>
		public string GetDeviceCustomName(Device oDevice)
		{
			string strDeviceCustomName = oDevice.GetDeviceName();
			if (strDeviceCustomName.Equals(""))
			{
				if (oDevice.oFirmware != null)
				{
					strDeviceCustomName = App.MyLanguageHandler.GetLocalizedString(oDevice.oFirmware.strFirmwareResource);
				}
				else
				{
					strDeviceCustomName = "?";
				}
			}
			return strDeviceCustomName;
		}

		/// <summary>
		/// Fills slot 1 or 2 and its two labels; a null device or any other slot number changes
		/// nothing. For a location that is a file, the label shows the text after the last
		/// backslash, and the tooltip shows the full path. Example: a location ending in
		/// "\\dev.dat" shows "dev.dat"; with no backslash LastIndexOf gives -1, so the whole string
		/// is shown.
		/// </summary>
		public void SetSelection(Device oDevice, int mySelection)
		{
			if (oDevice != null)
			{
				switch (mySelection)
				{
					case 1:
						this.m_oDevice1 = oDevice;
						this.ComparisonSubDevice1.Content = GetDeviceCustomName(oDevice);
						this.ComparisonSubDevice1.ToolTip = GetDeviceUnitName(oDevice);
						if (App.MyModelAccess.GetLocationList().GetLocation(this.m_oDevice1.strLocation).bIsFile == true)
						{
							this.ComparisonLocation1.Content = this.m_oDevice1.strLocation.Substring(this.m_oDevice1.strLocation.LastIndexOf("\\") + 1);
							this.ComparisonLocation1.ToolTip = this.m_oDevice1.strLocation;
						}
						else
						{
							this.ComparisonLocation1.Content = this.m_oDevice1.strLocation;
						}
						break;
					case 2:
						this.m_oDevice2 = oDevice;
						this.ComparisonSubDevice2.Content = GetDeviceCustomName(oDevice);
						this.ComparisonSubDevice2.ToolTip = GetDeviceUnitName(oDevice);
						if (App.MyModelAccess.GetLocationList().GetLocation(this.m_oDevice2.strLocation).bIsFile == true)
						{
							this.ComparisonLocation2.Content = this.m_oDevice2.strLocation.Substring(this.m_oDevice2.strLocation.LastIndexOf("\\") + 1);
							this.ComparisonLocation2.ToolTip = this.m_oDevice2.strLocation;
						}
						else
						{
							this.ComparisonLocation2.Content = this.m_oDevice2.strLocation;
						}
						break;
				}
			}
		}

		/// <summary>
		/// A slot is kept only if the model's device for its location is still equal under ==. A
		/// kept slot is re-applied so its names follow model changes. Otherwise the slot and its
		/// labels are cleared.
		/// </summary>
		private void UpdateSubDeviceEntries()
		{
			if (this.m_oDevice1 != null && this.m_oDevice1 == App.MyModelAccess.GetDevice(this.m_oDevice1.strLocation))
			{
				this.SetSelection(this.m_oDevice1, 1);
			}
			else
			{
				this.m_oDevice1 = null;
				this.ComparisonSubDevice1.Content = null;
				this.ComparisonSubDevice1.ToolTip = null;
				this.ComparisonLocation1.Content = null;
				this.ComparisonLocation1.ToolTip = null;
			}

			if (this.m_oDevice2 != null && this.m_oDevice2 == App.MyModelAccess.GetDevice(this.m_oDevice2.strLocation))
			{
				this.SetSelection(this.m_oDevice2, 2);
			}
			else
			{
				this.m_oDevice2 = null;
				this.ComparisonSubDevice2.Content = null;
				this.ComparisonSubDevice2.ToolTip = null;
				this.ComparisonLocation2.Content = null;
				this.ComparisonLocation2.ToolTip = null;
			}
		}

		/// <summary>
		/// Accepts only dragged ImageTreeViewItem data, and treats its Content as the Device for
		/// slot 1. The border highlight set on drag enter is reset, and errors are logged to the
		/// console. The event is marked handled in every case.
		/// </summary>
		private void ComparisonSubDevice1_Drop(object sender, DragEventArgs e)
		{
			try
			{
				if (e.Data.GetDataPresent(typeof(ImageTreeViewItem)) &&
					sender != (e.Data.GetData(typeof(ImageTreeViewItem)) as ImageTreeViewItem))
				{
					ImageTreeViewItem item = e.Data.GetData(typeof(ImageTreeViewItem)) as ImageTreeViewItem;
					this.SetSelection((Device)item.Content, 1);
				}
				((Label)sender).BorderBrush = null;
			}
			catch (Exception myException)
			{
				Console.WriteLine("WPFClient: ComparisonView Exception: " + myException.Message);
			}
			e.Handled = true;
		}

		/// <summary>
		/// Same as the slot 1 drop, for slot 2.
		/// </summary>
		private void ComparisonSubDevice2_Drop(object sender, DragEventArgs e)
		{
			try
			{
				if (e.Data.GetDataPresent(typeof(ImageTreeViewItem)) &&
					sender != (e.Data.GetData(typeof(ImageTreeViewItem)) as ImageTreeViewItem))
				{
					ImageTreeViewItem item = e.Data.GetData(typeof(ImageTreeViewItem)) as ImageTreeViewItem;
					this.SetSelection((Device)item.Content, 2);
				}
				((Label)sender).BorderBrush = null;
			}
			catch (Exception myException)
			{
				Console.WriteLine("WPFClient: ComparisonView Exception: " + myException.Message);
			}
			e.Handled = true;
		}

		/// <summary>
		/// Offers Copy only for ImageTreeViewItem data, and marks the label with a green border as
		/// drop feedback.
		/// </summary>
		private void ComparisonSubDevice1_PreviewDragEnter(object sender, DragEventArgs e)
		{
			try
			{
				if (!e.Data.GetDataPresent(typeof(ImageTreeViewItem)))
				{
					e.Effects = DragDropEffects.None;
				}
				else
				{
					e.Effects = DragDropEffects.Copy;
					((Label)sender).BorderBrush = Brushes.Green;
				}
			}
			catch (Exception myException)
			{
				Console.WriteLine("WPFClient: ComparisonView DragEnter Exception: " + myException.Message);
			}
			e.Handled = true;
		}

		/// <summary>
		/// Clears the green border set on drag enter when the pointer leaves slot 1.
		/// </summary>
		private void ComparisonSubDevice1_PreviewDragLeave(object sender, DragEventArgs e)
		{
			((Label)sender).BorderBrush = null;
			e.Handled = true;
		}

		/// <summary>
		/// Same as the slot 1 drag enter, for slot 2.
		/// </summary>
		private void ComparisonSubDevice2_PreviewDragEnter(object sender, DragEventArgs e)
		{
			try
			{
				if (!e.Data.GetDataPresent(typeof(ImageTreeViewItem)))
				{
					e.Effects = DragDropEffects.None;
				}
				else
				{
					e.Effects = DragDropEffects.Copy;
					((Label)sender).BorderBrush = Brushes.Green;
				}
			}
			catch (Exception myException)
			{
				Console.WriteLine("WPFClient: ComparisonView DragEnter Exception: " + myException.Message);
			}
			e.Handled = true;
		}

		/// <summary>
		/// Clears the slot 2 border when the drag leaves.
		/// </summary>
		private void ComparisonSubDevice2_PreviewDragLeave(object sender, DragEventArgs e)
		{
			((Label)sender).BorderBrush = null;
			e.Handled = true;
		}
    }
}
