/*
 * Manages a corridor's origin–destination zones inside the analysis window: it loads them, keeps
 * per-pair rules and per-zone targets, filters and summarises the grid, and finds zones on the
 * diagram. LoadCorridorZones fills CorridorODZones and sets odPairFilter. It takes one of two routes: the
 * arterial route builds and caches a subgraph, and the freeway route reads a snapshot from
 * FratarRunner. Rule edits go through EnsureCorridorsEditable and then RefreshAfterRuleChange,
 * which clears or keeps results and rebuilds the views. The zoneValueCache/zoneValueCorridorId/zoneValueStartTime fields form a
 * zone-value cache. It counts as valid only for the corridor Id and working-period start time it
 * was built for, and ResetCorridorZones or ClearZoneCache drop it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Threading;
using VHelper;

namespace Views
{
	public sealed partial class CorridorAnalysisWindow : Window, INotifyPropertyChanged, IComponentConnector
	{
		private void OnExcludeClicked(object sender, RoutedEventArgs e)
		{
			// An exclusion carries no value, so 0.0 is passed and ApplyOdPairRule stores 0 anyway.
			// Results are cleared because keepResults is false.
			this.ApplyOdPairRule(CorridorODPairRuleMode.Excluded, 0.0, false);
		}

		private void OnFixedValueClicked(object sender, RoutedEventArgs e)
		{
			double text;
			// Zero is accepted, but text that will not parse, NaN, infinity and negatives are
			// rejected. For example, "12.5" passes and "-1" shows the warning. Parsing uses the
			// current culture, so the decimal separator follows the user's locale.
			bool flag = !double.TryParse(this.targetValueBox.Text, NumberStyles.Float, CultureInfo.CurrentCulture, out text) || double.IsNaN(text) || double.IsInfinity(text) || text < 0.0;
			if (flag)
			{
				MessageBox.Show(this, RuntimeGuard.Lookup(1924451677), RuntimeGuard.Lookup(1924451988), MessageBoxButton.OK, MessageBoxImage.Exclamation);
			}
			else
			{
				this.ApplyOdPairRule(CorridorODPairRuleMode.FixedValue, text, false);
			}
		}

		private void OnClearRulesClicked(object sender, RoutedEventArgs e)
		{
			this.RemoveOdPairRules(false);
		}

		/// <summary>
		/// Removes the rules matched by IsSelectedOdPairRule from the selected corridor. It does
		/// nothing when the corridor or its rule list is null, or when edits are blocked. The views
		/// are refreshed only if at least one rule was actually removed, so a no-op click leaves
		/// results in place.
		/// </summary>
		private void RemoveOdPairRules(bool keepResults)
		{
			bool flag = this.SelectedCorridor?.ODPairRules == null || this.EnsureCorridorsEditable();
			if (!flag)
			{
				int num = this.SelectedCorridor.ODPairRules.RemoveAll(new Predicate<CorridorODPairRule>(this.IsSelectedOdPairRule));
				bool flag2 = num > 0;
				if (flag2)
				{
					this.RefreshAfterRuleChange(keepResults);
				}
			}
		}

		private void ApplyOdPairRule(CorridorODPairRuleMode mode, double fixedValue, bool keepResults)
		{
			// EnsureCorridorsEditable returns true when edits are blocked, so true here means
			// stop.
			bool flag = this.SelectedCorridor == null || this.EnsureCorridorsEditable();
			if (!flag)
			{
				List<NetworkElement> list = this.GetDisplayZones(false);
				// The pair is the first origin zone and the first destination zone among the zones
				// shown for the current demand class. Any further matches are ignored.
				NetworkElement ozone = Enumerable.FirstOrDefault<NetworkElement>(list, new Func<NetworkElement, bool>(this.IsOriginZone));
				NetworkElement ozone2 = Enumerable.FirstOrDefault<NetworkElement>(list, new Func<NetworkElement, bool>(this.IsDestinationZone));
				// Both zones must exist and must accept their role, and they must have different
				// ZoneIds. A zone paired with itself gets the same notice as a missing zone.
				bool flag2 = ozone == null || ozone2 == null || !ozone.AcceptsOrigin() || !ozone2.AcceptsDestination() || ozone.ZoneId == ozone2.ZoneId;
				if (flag2)
				{
					MessageBox.Show(this, RuntimeGuard.Lookup(1924451968), RuntimeGuard.Lookup(1924451988), MessageBoxButton.OK, MessageBoxImage.Asterisk);
				}
				else
				{
					// Reachability is checked only for fixed values. An exclusion can be placed on
					// a pair that has no path.
					bool flag3 = mode == CorridorODPairRuleMode.FixedValue && !this.IsZonePairReachable(ozone, ozone2);
					if (flag3)
					{
						MessageBox.Show(this, RuntimeGuard.Lookup(1924452050), RuntimeGuard.Lookup(1924451988), MessageBoxButton.OK, MessageBoxImage.Exclamation);
					}
					else
					{
						bool flag4 = this.SelectedCorridor.ODPairRules == null;
						if (flag4)
						{
							this.SelectedCorridor.ODPairRules = new List<CorridorODPairRule>();
						}
						// Any earlier rules matched by MatchesSelectedOdPair are removed before the
						// new one is added, so reapplying replaces rather than stacks.
						this.SelectedCorridor.ODPairRules.RemoveAll(new Predicate<CorridorODPairRule>(this.MatchesSelectedOdPair));
						this.SelectedCorridor.ODPairRules.Add(new CorridorODPairRule
						{
							DemandClass = this.SelectedCorridorDemandClass,
							OriginZoneKey = this.fileNameFilter,
							DestinationZoneKey = this.destinationZoneKey,
							Mode = mode,
							FixedValue = ((mode == CorridorODPairRuleMode.FixedValue) ? fixedValue : 0.0)
						});
						this.RefreshAfterRuleChange(keepResults);
					}
				}
			}
		}

		/// <summary>
		/// Shared tail for every rule change. It first clears the result matrix unless keepResults
		/// is set, then marks the result status and redraws the views. Feasibility is recomputed
		/// only when feasibilityRowLabels already exists. Saved results for the corridor are restored and the rule
		/// list is rebuilt last, so the list reflects the final state.
		/// </summary>
		private void RefreshAfterRuleChange(bool keepResults)
		{
			bool flag = !keepResults;
			if (flag)
			{
				this.ClearResultMatrix();
			}
			this.ODMEResultMatrixStatus = RuntimeGuard.Lookup(1924464284);
			this.RefreshViews(true, false, true);
			bool flag2 = this.feasibilityRowLabels != null;
			if (flag2)
			{
				this.ComputeFeasibility();
			}
			this.RestoreResultsForCorridor();
			this.RebuildRuleList();
		}

		/// <summary>
		/// Inverted sense: returns false when CanChangeCorridors allows edits. It returns true,
		/// after writing a status message, when edits must be refused.
		/// </summary>
		private bool EnsureCorridorsEditable()
		{
			bool flag = this.CanChangeCorridors;
			bool flag2;
			if (flag)
			{
				flag2 = false;
			}
			else
			{
				this.WindowStatus = RuntimeGuard.Lookup(1924451853);
				flag2 = true;
			}
			return flag2;
		}

		private bool IsZoneCacheValid()
		{
			// The cache is trusted only if it was built for the currently selected corridor Id and
			// the file's current WorkingPeriodStartTime. Changing either makes it stale without
			// clearing it.
			return this.zoneValueCache != null && this.zoneValueCorridorId != null && this.SelectedCorridor != null && this.zoneValueCorridorId.Value == this.SelectedCorridor.Id && this.zoneValueStartTime != null && this.VHelperFile != null && this.zoneValueStartTime.Value == this.VHelperFile.WorkingPeriodStartTime;
		}

		private void UpdateZoneValueCache(IEnumerable<NetworkElement> zones)
		{ UpdateZoneValueCacheAside(zones); }

		private void RefreshZoneGrid()
		{
			// With a stale or empty cache the measured flows are not reapplied and the grid keeps
			// its previous values.
			bool flag = !this.IsZoneCacheValid();
			if (!flag)
			{
				DemandFlowHelper.ApplyMeasuredFlows(this.CorridorODZones, this.zoneValueCache, this.HasEligibleDemandPaths(), this.GetCorridorLinkIds());
				bool flag2 = this.OdZoneGrid != null;
				if (flag2)
				{
					this.OdZoneGrid.Items.Refresh();
				}
				this.UpdateSummaryText();
			}
		}

		private void ClearZoneCache()
		{
			this.zoneValueCache = null;
			this.zoneValueCorridorId = null;
			this.zoneValueStartTime = null;
		}

		/// <summary>
		/// Returns true only when at least one zone was loaded. Every failure route calls
		/// ResetCorridorZones so the grid never shows zones from a previous corridor. When
		/// showMessages is false, failures are reported only through the log and WindowStatus,
		/// except for a new invalid-error message.
		/// </summary>
		internal bool LoadCorridorZones(bool showMessageWhenFail)
		{ bool __result = default; LoadCorridorZonesAside(showMessageWhenFail, ref __result); return __result; }

		/// <summary>
		/// Clears the zones together with everything derived from them: the pair filter, cachedScenarioData/cachedAnalysisResult
		/// and the value cache. Status and run-button state are then updated to match the empty
		/// list.
		/// </summary>
		private void ResetCorridorZones()
		{
			this.CorridorODZones.Clear();
			this.odPairFilter = null;
			this.cachedScenarioData = null;
			this.cachedAnalysisResult = null;
			this.ClearZoneCache();
			this.UpdateZoneStatus();
			this.UpdateRunButtonState();
		}

		private void UpdateZoneStatus()
		{ UpdateZoneStatusAside(); }

		/// <summary>
		/// Non-internal-transfer zones ordered by ZoneId. Only its Count is used in this window's
		/// status text.
		/// </summary>
		private List<NetworkElement> GetSortedDisplayZones()
		{
			return Enumerable.ToList<NetworkElement>(Enumerable.OrderBy<NetworkElement, int>(Enumerable.Where<NetworkElement>(this.CorridorODZones, (NetworkElement zone) => !zone.IsInternalTransfer()), (NetworkElement zone) => zone.ZoneId));
		}

		private string BuildZoneCountSummary()
		{
			List<NetworkElement> list = this.GetDisplayZones(true);
			bool flag = list.Count == 0;
			string result;
			if (flag)
			{
				result = RuntimeGuard.Lookup(1924452933);
			}
			else
			{
				int num = Enumerable.Count<NetworkElement>(list, (NetworkElement zone) => zone.IsInternalTransfer());
				// For example, 12 displayed zones of which 3 are internal transfers give 3 and 9.
				int num2 = list.Count - num;
				result = string.Format(RuntimeGuard.Lookup(1924453311), CorridorAnalysisWindow.DescribeCountTargetType(this.SelectedCountTargetType), num, num2);
			}
			return result;
		}

		private void RefreshGeneralPurposeZones()
		{
			bool isArterialCorridor = this.IsArterialCorridor;
			if (isArterialCorridor)
			{
				this.RefreshZoneResults();
			}
			else
			{
				// cachedScenarioData/cachedAnalysisResult are dropped unless the class is GeneralPurpose and the value cache is
				// still valid for this corridor and period.
				bool flag = this.SelectedCorridorDemandClass != CorridorDemandClass.GeneralPurpose || !this.IsZoneCacheValid();
				if (flag)
				{
					this.cachedScenarioData = null;
					this.cachedAnalysisResult = null;
				}
				DemandFlowHelper.ApplyCorridorDemand(this.GetNetwork(), this.CorridorODZones, this.SelectedCorridor, this.Corridors, (this.VHelperFile != null) ? this.VHelperFile.WorkingPeriodStartTime : 0, this.SelectedCorridorDemandClass, this.SelectedCountTargetType, this.HasEligibleDemandPaths(), this.GetDemandFactors());
				bool flag2 = this.OdZoneGrid != null;
				if (flag2)
				{
					this.OdZoneGrid.Items.Refresh();
				}
				this.UpdateSummaryText();
			}
		}

		private void OnZoneTargetEditEnding(object sender, DataGridCellEditEndingEventArgs e)
		{
			// Only committed edits in the aliz column are handled, and cancelled edits or other
			// columns fall through with no effect.
			bool flag = this.aliz != e.Column || e.EditAction != DataGridEditAction.Commit;
			if (flag)
			{
			}
			else
			{
				NetworkElement zone = e.Row.Item as NetworkElement;
				bool flag2 = zone == null;
				if (!flag2)
				{
					TextBox textBox = e.EditingElement as TextBox;
					bool flag3 = textBox == null || this.VHelperFile == null || this.SelectedCorridor == null;
					if (!flag3)
					{
						CultureInfo currentCulture = CultureInfo.CurrentCulture;
						string text = textBox.Text.Trim();
						int workingPeriodStartTime = this.VHelperFile.WorkingPeriodStartTime;
						// Used only in status messages. A zone without a description is named by a
						// prefix plus its ZoneId.
						string text2 = string.IsNullOrWhiteSpace(zone.Description) ? (RuntimeGuard.Lookup(1924558212) + zone.ZoneId.ToString(currentCulture)) : zone.Description;
						double? num = zone.GetSpeed();
						double value;
						string text3;
						if (num == null)
						{
							text3 = string.Empty;
						}
						else
						{
							num = zone.GetSpeed();
							value = num.Value;
							text3 = value.ToString(RuntimeGuard.Lookup(1924548024), currentCulture);
						}
						string currentText = text3;
						// The trimmed input is compared ordinally with the zone's current speed
						// value, formatted the same way. An unchanged cell does nothing, and a
						// cell that showed nothing and is left empty also does nothing.
						bool flag4 = string.Equals(text, currentText, StringComparison.Ordinal);
						if (!flag4)
						{
							bool isArterialCorridor = this.IsArterialCorridor;
							// Arterial corridors do not take typed targets here, so only a status
							// message is written.
							if (isArterialCorridor)
							{
								this.WindowStatus = RuntimeGuard.Lookup(1924453275) + text2 + RuntimeGuard.Lookup(1924453318);
							}
							else
							{
								// Targets are stored by zone name, so nameless zones, internal
								// transfers and zones that accept neither origin nor destination
								// are refused.
								bool flag5 = zone.IsInternalTransfer() || string.IsNullOrWhiteSpace(zone.GetName()) || (!zone.AcceptsOrigin() && !zone.AcceptsDestination());
								if (flag5)
								{
									this.WindowStatus = RuntimeGuard.Lookup(1924453180) + text2 + RuntimeGuard.Lookup(1924453318);
								}
								else
								{
									// Clearing the cell removes the target for this period by
									// passing null.
									bool flag6 = text.Length == 0;
									if (flag6)
									{
										// If SetTypedZoneTarget reports no change, nothing is
										// refreshed and the status is left untouched.
										bool flag7 = !this.SelectedCorridor.SetTypedZoneTarget(zone.GetName(), workingPeriodStartTime, null);
										if (flag7)
										{
											return;
										}
										this.WindowStatus = text2 + RuntimeGuard.Lookup(1924453130) + workingPeriodStartTime.ToString() + RuntimeGuard.Lookup(1924429626);
									}
									else
									{
										double num2;
										// Thousands separators are allowed in the current culture,
										// and negative values are refused without storing
										// anything.
										bool flag8 = double.TryParse(text, NumberStyles.Float | NumberStyles.AllowThousands, currentCulture, out num2) && num2 >= 0.0;
										if (!flag8)
										{
											this.WindowStatus = RuntimeGuard.Lookup(1924575151) + text + RuntimeGuard.Lookup(1924575226);
											return;
										}
										bool flag9 = !this.SelectedCorridor.SetTypedZoneTarget(zone.GetName(), workingPeriodStartTime, new double?(num2));
										if (flag9)
										{
											return;
										}
										string[] array = new string[8];
										array[0] = text2;
										array[1] = RuntimeGuard.Lookup(1924575421);
										array[2] = num2.ToString(RuntimeGuard.Lookup(1924548024), currentCulture);
										array[3] = RuntimeGuard.Lookup(1924447946);
										array[4] = workingPeriodStartTime.ToString();
										array[5] = RuntimeGuard.Lookup(1924453192);
										int num3 = 6;
										num = zone.GetDemand();
										string text4;
										if (num == null)
										{
											text4 = string.Empty;
										}
										else
										{
											string arg = RuntimeGuard.Lookup(1924530603);
											num = zone.GetDemand();
											value = num.Value;
											text4 = arg + value.ToString(RuntimeGuard.Lookup(1924548024), currentCulture);
										}
										array[num3] = text4;
										array[7] = RuntimeGuard.Lookup(1924453545);
										this.WindowStatus = string.Concat(array);
									}
									// The refresh is queued at Background priority, so it runs
									// after this cell-edit event has returned and the grid has
									// finished its commit.
									base.Dispatcher.BeginInvoke(new Action(this.RefreshAfterChange), DispatcherPriority.Background, new object[0]);
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Only applies DemandFlowHelper.ClearExpressDemand to every loaded zone.
		/// </summary>
		private void ExportCorridorZones()
		{
			DemandFlowHelper.ClearExpressDemand(this.CorridorODZones);
		}

		/// <summary>
		/// Only applies DemandFlowHelper.AssignGeneralDemand to every loaded zone.
		/// </summary>
		private void ExportZoneReport()
		{
			DemandFlowHelper.AssignGeneralDemand(this.CorridorODZones);
		}

		private static string DescribeCountTargetType(VehicleClass targetType)
		{
			return DemandFlowHelper.GetClassLabel(targetType);
		}

		private HashSet<long> GetCorridorLinkIds()
		{
			return CorridorLinkCollector.CollectAllLinks(this.SelectedCorridor);
		}

		private HashSet<long> GetCorridorNodeIds()
		{
			return CorridorLinkCollector.CollectExpressLaneLinks(this.SelectedCorridor);
		}

		internal List<NetworkElement> GetDisplayZones(bool includeAll)
		{
			return this.GetZonesForDemandClass(this.SelectedCorridorDemandClass, includeAll);
		}

		internal List<NetworkElement> GetZonesForDemandClass(CorridorDemandClass demandClass, bool includeAll)
		{
			return DemandFlowHelper.SelectCorridorPaths(this.CorridorODZones, demandClass, includeAll);
		}

		/// <summary>
		/// Decided by CorridorMatrices using the current odPairFilter filter and demand class. When no
		/// zones are loaded, odPairFilter is null.
		/// </summary>
		private bool IsOdPairAllowed(NetworkElement origin, NetworkElement destination)
		{
			return CorridorMatrices.EvaluateCorridorPair(this.odPairFilter, origin, destination, this.SelectedCorridorDemandClass);
		}

		private void OnSearchKeyDown(object sender, KeyEventArgs e)
		{
			bool flag = e.Key != Key.Return;
			if (!flag)
			{
				this.ApplySearchFilter();
				e.Handled = true;
			}
		}

		private void OnRefreshClicked2(object sender, RoutedEventArgs e)
		{
			this.ApplySearchFilter();
		}

		private void OnClearSearchClicked(object sender, RoutedEventArgs e)
		{
			this.SearchTextBox.Clear();
			this.ApplySearchFilter();
		}

		/// <summary>
		/// The selection is cleared first so that no hidden row stays selected. The trimmed text is
		/// kept in zoneSearchText, and an empty search removes the view filter instead of applying a
		/// predicate that would match everything.
		/// </summary>
		private void ApplySearchFilter()
		{
			this.OdZoneGrid.UnselectAll();
			this.zoneSearchText = this.SearchTextBox.Text.Trim();
			this.corridorZonesViewSource.View.Filter = (string.IsNullOrEmpty(this.zoneSearchText) ? null : new Predicate<object>(this.FilterZone));
			this.UpdateSummaryText();
		}

		private static bool MatchesSearchTerms(NetworkElement zone, string terms)
		{
			CorridorAnalysisWindow.FilterContext e = new CorridorAnalysisWindow.FilterContext();
			bool flag = zone == null;
			bool result;
			if (flag)
			{
				result = false;
			}
			else
			{
				// Many zone properties are joined into one searchable string. Null values become
				// empty text in string.Join, so missing properties do not break matching.
				e.filterText = string.Join(RuntimeGuard.Lookup(1924540373), new object[]
				{
					zone.ZoneId,
					zone.GetName(),
					zone.Description,
					zone.Type,
					zone.Kind,
					zone.LinkId,
					zone.GetLinkNumber(),
					zone.NodeId,
					zone.GetOrder(),
					zone.GetLabel(),
					zone.PathType,
					zone.StreetLightZoneId,
					zone.DisplayName,
					zone.GetSpeed(),
					zone.MinSpeed,
					zone.MaxSpeed,
					zone.GetPathMode(),
					zone.GetLaneCount(),
					zone.GetStartIndex(),
					zone.GetStartNodeId(),
					zone.GetZoneName(),
					zone.Alias
				});
				// Terms are split on spaces with empty entries dropped, and each term must be
				// accepted by Matches. For example, "12 ramp" keeps a row only if both "12" and
				// "ramp" match. An all-space search leaves no terms and so matches every zone.
				result = Enumerable.All<string>(terms.Split(new char[]
				{
					' '
				}, StringSplitOptions.RemoveEmptyEntries), new Func<string, bool>(e.Matches));
			}
			return result;
		}

		private void UpdateSummaryText()
		{ UpdateSummaryTextAside(); }

		/// <summary>
		/// The fourth value is first minus second. For example, 120 and 80 give 40, and a negative
		/// result means the second sum is larger.
		/// </summary>
		private static string FormatSummaryLine(string label, double first, double second)
		{
			return string.Format(CultureInfo.CurrentCulture, RuntimeGuard.Lookup(1924453580), new object[]
			{
				label,
				first,
				second,
				first - second
			});
		}

		private void OnZoneActionClicked(object sender, RoutedEventArgs e)
		{ OnZoneActionClickedAside(sender, e); }

		private void OnZoneIncludedChanged(object sender, RoutedEventArgs e)
		{
			CheckBox checkBox = sender as CheckBox;
			NetworkElement zone = checkBox?.DataContext as NetworkElement;
			FreewayCorridorDefinition corridor = this.SelectedCorridor;
			// Only standard connectors with a name are toggled, because inclusion is stored
			// against the zone name.
			bool flag = zone == null || corridor == null || !zone.IsStandardConnector || string.IsNullOrWhiteSpace(zone.GetName());
			if (!flag)
			{
				bool? isChecked = checkBox.IsChecked;
				// Only an explicit false unchecks. Both true and the indeterminate null count as
				// included.
				bool flag2 = !(!isChecked.GetValueOrDefault() & isChecked != null);
				zone.IsEnabled = flag2;
				corridor.SetZoneIncludedInODME(zone.GetName(), flag2);
				// Inclusion changes the set of zones feeding ODME, so the cache, the feasibility
				// matrix and the results are all discarded before the views are rebuilt.
				this.ClearZoneCache();
				this.ClearFeasibilityMatrix();
				this.ClearResultMatrix();
				this.RefreshViews(true, false, true);
				this.RebuildStreetLightOdMatrix();
				this.UpdateZoneStatus();
				this.WindowStatus = (flag2 ? (RuntimeGuard.Lookup(1924558212) + zone.ZoneId.ToString() + RuntimeGuard.Lookup(1924453453)) : (RuntimeGuard.Lookup(1924558212) + zone.ZoneId.ToString() + RuntimeGuard.Lookup(1924453382)));
			}
		}

		private bool AddZoneToCorridor(NetworkElement zone)
		{
			VISSIMNetwork vissimnetwork = this.GetNetwork();
			bool flag = vissimnetwork == null;
			bool result;
			if (flag)
			{
				this.GetOrCreateCommand().LogWarning(RuntimeGuard.Lookup(1924404506));
				result = false;
			}
			else
			{
				LinkModel link;
				// The zone must resolve to a link road. Otherwise the status names the connector
				// link Id and the zone Id, and false is returned.
				bool flag2 = !CorridorAnalysisWindow.TryGetLinkRoad(vissimnetwork, zone, out link);
				if (flag2)
				{
					this.WindowStatus = string.Concat(new string[]
					{
						RuntimeGuard.Lookup(1924453796),
						CorridorZoneBuilder.GetConnectorLinkId(zone).ToString(),
						RuntimeGuard.Lookup(1924453763),
						zone.ZoneId.ToString(),
						RuntimeGuard.Lookup(1924545334)
					});
					result = false;
				}
				else
				{
					this.GetAnalysisContext().ShowNetwork();
					this.GetAnalysisContext().ShowArea(link.GetExtent());
					this.WindowStatus = RuntimeGuard.Lookup(1924453862) + zone.ZoneId.ToString() + RuntimeGuard.Lookup(1924453824);
					result = true;
				}
			}
			return result;
		}

		/// <summary>
		/// Looks for the zone's visual first. If it is not found, the diagram is rendered once and
		/// the search is retried, and a second miss reports the zone in WindowStatus. A failed
		/// render returns false without changing the status.
		/// </summary>
		private bool HighlightZone(NetworkElement zone)
		{
			System.Windows.Media.DrawingVisual drawingVisual;
			bool flag = !this.FindZoneVisual(zone, out drawingVisual);
			bool result;
			if (flag)
			{
				bool flag2 = !this.ShowZoneOnStickDiagram(zone);
				if (flag2)
				{
					result = false;
				}
				else
				{
					bool flag3 = !this.FindZoneVisual(zone, out drawingVisual);
					if (flag3)
					{
						this.WindowStatus = RuntimeGuard.Lookup(1924453681) + zone.ZoneId.ToString() + RuntimeGuard.Lookup(1924453662);
						result = false;
					}
					else
					{
						HighlightZoneAside1();
						this.ZoomToVisual(drawingVisual);
						this.WindowStatus = RuntimeGuard.Lookup(1924453862) + zone.ZoneId.ToString() + RuntimeGuard.Lookup(1924453733);
						result = true;
					}
				}
			}
			else
			{
				HighlightZoneAside2();
				this.ZoomToVisual(drawingVisual);
				this.WindowStatus = RuntimeGuard.Lookup(1924453862) + zone.ZoneId.ToString() + RuntimeGuard.Lookup(1924453733);
				result = true;
			}
			return result;
		}

		private bool ShowZoneOnStickDiagram(NetworkElement zone)
		{
			// For internal-transfer zones this sets ShowInternalCorridorODZonesOnStickDiagram to
			// true before rendering. Nothing here sets it back to false.
			bool flag = zone != null && zone.IsInternalTransfer();
			if (flag)
			{
				this.ShowInternalCorridorODZonesOnStickDiagram = true;
			}
			return this.RenderDiagram(true, true, true);
		}

		private bool FindZoneVisual(NetworkElement zone, out System.Windows.Media.DrawingVisual visual)
		{
			// visual is null on every route that returns false.
			visual = null;
			// No search is made without a zone or a network view, when akqg is missing, or when
			// auyl() returns true.
			bool flag = zone == null || this.GetNetworkView() == null || this.GetNetworkView().zoomableCanvas == null || this.GetNetworkView().zoomableCanvas.IsContentEmpty();
			bool result;
			if (flag)
			{
				result = false;
			}
			else
			{
				System.Windows.Media.DrawingVisual drawingVisual = this.GetNetworkView().zoomableCanvas.GetVisual();
				bool flag2 = drawingVisual == null;
				if (flag2)
				{
					result = false;
				}
				else
				{
					result = CorridorAnalysisWindow.FindVisualByZoneId(drawingVisual, zone.ZoneId, out visual);
				}
			}
			return result;
		}
	}
}
