/*
 * Turns corridor paths into count stations on their entry and exit connectors, sums OD flows onto
 * links, and fits an OD matrix to the station counts. SolveCountFit splits cells into open
 * variables and locked cells, and turns row and column targets into hard controls net of locked
 * flow. It then screens stations three times: against their shared flow, against a capacity bound,
 * and by solving each one alone. After that, a joint solve drops the worst-residual station until
 * a solve converges. Stations that cannot be met go into the report with a message. FitState
 * carries the data shared by the solve and reject delegates.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using VHelper;
using Views;

/// <summary>
/// 快速路计数拟合 - 收集计数断面并将OD矩阵拟合到观测计数
/// </summary>
internal static partial class FreewayCountFitting
{
	/// <summary>
	/// 收集走廊路径入口和出口连接器上的计数断面
	/// </summary>
	internal static List<TargetCounter> CollectCountStations(VISSIMNetwork network, FreewayCorridorDefinition corridor, int interval, Func<long, double> measuredFlow)
	{
		// A null network or null corridor paths gives an empty list rather than an exception.
		var stations = new List<TargetCounter>();
		if (network == null || corridor?.Paths == null)
		{
			return stations;
		}

		foreach (FreewayPathDefinition path in corridor.Paths.Where(p => IsCountPath(p)))
		{
			// Each path offers up to two connectors, with the entry flagged true and the exit
			// false.
			var connectors = new[]
			{
				new IdEntryPair<long?, bool>(path.ParentEntryConnectorID, true),
				new IdEntryPair<long?, bool>(path.ParentExitConnectorID, false)
			};

			foreach (IdEntryPair<long?, bool> connector in connectors)
			{
				// Skips missing or non-positive ids. It also skips any connector that
				// MatchesConnector pairs with an existing station, so a shared connector is
				// labelled after the first path that reaches it.
				if (!connector.Id.HasValue || connector.Id.Value <= 0L || stations.Any(s => MatchesConnector(s, connector)))
				{
					continue;
				}

				long connectorId = connector.Id.Value;
				double measured = 0d;
				int count;
				// The total class is tried first, and only then is the measured flow used. If only
				// general purpose resolves, that count is kept and the measured value stays 0. If
				// neither resolves, no station is made.
				if (DemandFlowHelper.TryResolveNetworkValue(network, connectorId, interval, VehicleClass.Total, false, out count))
				{
					measured = measuredFlow == null ? 0d : measuredFlow(connectorId);
				}
				else if (!DemandFlowHelper.TryResolveNetworkValue(network, connectorId, interval, VehicleClass.GeneralPurpose, false, out count))
				{
					continue;
				}

				var station = new TargetCounter();
				// A blank path name falls back to a fixed prefix plus the path id.
				station.SetLabel(string.IsNullOrWhiteSpace(path.Name) ? RuntimeGuard.Lookup(1924635023) + path.Id.ToString() : path.Name);
				station.SetSequence(connectorId);
				station.SetInverted(connector.IsEntry);
				station.Count = count;
				station.SetOffset(measured);
				stations.Add(station);
			}
		}

		return stations;
	}

	/// <summary>
	/// 将OD矩阵的流量累加到各检测路段，返回按路段查询流量的函数
	/// </summary>
	internal static Func<long, double> BuildDetectorFlowMap(double[,] matrix, IList<NetworkElement> paths, Func<NetworkElement, NetworkElement, IList<long>> linksBetween)
	{
		// Each positive OD cell adds its flow to every link between its origin and destination
		// paths. Cells that touch an express-lane path are skipped. The matrix must be at least
		// paths.Count square.
		var flowTotals = new Dictionary<long, double>();
		for (int row = 0; row < paths.Count; row++)
		{
			for (int column = 0; column < paths.Count; column++)
			{
				double flow = matrix[row, column];
				if (flow <= 0d || paths[row].PathType == FreewayPathType.ExpressLanes || paths[column].PathType == FreewayPathType.ExpressLanes)
				{
					continue;
				}

				// Distinct stops a repeated link from counting the same cell twice. A cell with
				// flow 100 and links {5,5,7} adds 100 to link 5 and 100 to link 7. A null link
				// list counts as empty.
				foreach (long linkId in (linksBetween(paths[row], paths[column]) ?? new List<long>()).Distinct())
				{
					double current;
					flowTotals.TryGetValue(linkId, out current);
					flowTotals[linkId] = current + flow;
				}
			}
		}

		// Links that no cell touched return 0 rather than throwing.
		return linkId => flowTotals.TryGetValue(linkId, out double total) ? total : 0d;
	}

	/// <summary>
	/// 将OD矩阵拟合到计数断面，返回拟合结果与无法满足的断面
	/// </summary>
	internal static ValidationReport3 SolveCountFit(double[,] matrix, bool[,] fixedCells, IList<double> rowTargets, IList<double> columnTargets, Func<int, int, IList<long>> cellLinks, IList<TargetCounter> stations)
	{
		var state = new FitState();
		state.Matrix = matrix;
		// The size comes from the first dimension, and fixedCells and both target lists must cover
		// that many rows and columns.
		int size = state.Matrix.GetLength(0);
		// Works on a clone, so the caller's matrix is never written. With no stations the clone
		// comes back unchanged.
		state.Result = new ValidationReport3 { Values = (double[,])state.Matrix.Clone() };
		if (stations == null || stations.Count == 0)
		{
			return state.Result;
		}

		var fixedRowSums = new double[size];
		var fixedColumnSums = new double[size];
		for (int row = 0; row < size; row++)
		{
			for (int column = 0; column < size; column++)
			{
				if (fixedCells[row, column])
				{
					fixedRowSums[row] += state.Matrix[row, column];
					fixedColumnSums[column] += state.Matrix[row, column];
				}
			}
		}

		state.OpenCells = new List<Tuple<int, int>>();
		var cellIndex = new Dictionary<Tuple<int, int>, int>();
		for (int row = 0; row < size; row++)
		{
			for (int column = 0; column < size; column++)
			{
				// A cell becomes a variable only if it is unfixed, positive, and its row and
				// column each have more than 0.01 left after fixed flow. A row target of 100 with
				// 99.995 fixed opens none of that row's cells.
				if (!fixedCells[row, column] && state.Matrix[row, column] > 0d &&
					rowTargets[row] - fixedRowSums[row] > 0.01 && columnTargets[column] - fixedColumnSums[column] > 0.01)
				{
					cellIndex[Tuple.Create(row, column)] = state.OpenCells.Count;
					state.OpenCells.Add(Tuple.Create(row, column));
				}
			}
		}

		// These sums include fixed cells and unfixed cells that failed the test above, so the
		// control targets below are net of all flow that is not a variable.
		var lockedRowSums = new double[size];
		var lockedColumnSums = new double[size];
		for (int row = 0; row < size; row++)
		{
			for (int column = 0; column < size; column++)
			{
				if (!cellIndex.ContainsKey(Tuple.Create(row, column)))
				{
					lockedRowSums[row] += state.Matrix[row, column];
					lockedColumnSums[column] += state.Matrix[row, column];
				}
			}
		}

		state.Stations = new List<FitStation>();
		foreach (TargetCounter station in stations)
		{
			var fitStation = new FitStation { Station = station };
			for (int row = 0; row < size; row++)
			{
				for (int column = 0; column < size; column++)
				{
					if (state.Matrix[row, column] <= 0d)
					{
						continue;
					}

					IList<long> links = cellLinks(row, column);
					if (links == null || !links.Contains(station.GetSequence()))
					{
						continue;
					}

					// Flow on a cell the station sees either becomes a variable index or is added
					// to SharedFlow as a constant.
					int variable;
					if (cellIndex.TryGetValue(Tuple.Create(row, column), out variable))
					{
						fitStation.PathIndices.Add(variable);
					}
					else
					{
						fitStation.SharedFlow += state.Matrix[row, column];
					}
				}
			}

			// With a target of 500 and shared flow of 520, the station is over-served and
			// reported. With shared flow of 450 and no variables, 50 is unreachable. With shared
			// flow of 500 and no variables, the station is already met and is listed.
			double remaining = station.Target - fitStation.SharedFlow;
			if (remaining < -0.01)
			{
				state.Result.GetNamedIssues().Add(new KeyValuePair<TargetCounter, string>(station,
					string.Format(CultureInfo.InvariantCulture, RuntimeGuard.Lookup(1924635121), station.Target, station.GetOffset(), fitStation.SharedFlow)));
			}
			else if (fitStation.PathIndices.Count == 0 && remaining > 0.01)
			{
				state.Result.GetNamedIssues().Add(new KeyValuePair<TargetCounter, string>(station,
					string.Format(CultureInfo.InvariantCulture, RuntimeGuard.Lookup(1924634909), remaining)));
			}
			else if (fitStation.PathIndices.Count > 0)
			{
				state.Stations.Add(fitStation);
			}
			else
			{
				state.Result.GetItems().Add(station);
			}
		}

		// One weight per open cell, in OpenCells order, so weight k belongs to variable k.
		state.CellWeights = state.OpenCells.Select(cell => state.GetCellWeight(cell)).ToArray();

		var rowControls = new List<CountFitControl>();
		var columnControls = new List<CountFitControl>();
		for (int index = 0; index < size; index++)
		{
			// A row or column with no open cells gets no control.
			List<int> rowCells = Enumerable.Range(0, state.OpenCells.Count).Where(k => state.OpenCells[k].Item1 == index).ToList();
			if (rowCells.Count > 0)
			{
				rowControls.Add(new CountFitControl
				{
					Name = RuntimeGuard.Lookup(1924634971) + index.ToString(),
					Target = rowTargets[index] - lockedRowSums[index],
					IsHard = true,
					VariableIndices = rowCells
				});
			}

			List<int> columnCells = Enumerable.Range(0, state.OpenCells.Count).Where(k => state.OpenCells[k].Item2 == index).ToList();
			if (columnCells.Count > 0)
			{
				columnControls.Add(new CountFitControl
				{
					Name = RuntimeGuard.Lookup(1924634953) + index.ToString(),
					Target = columnTargets[index] - lockedColumnSums[index],
					IsHard = true,
					VariableIndices = columnCells
				});
			}
		}

		// Column targets are scaled so their sum equals the row sum. Rows totalling 300 against
		// columns totalling 200 multiply each column target by 1.5. Scaling is skipped if either
		// total is not positive.
		double rowTotal = rowControls.Sum(c => c.Target);
		double columnTotal = columnControls.Sum(c => c.Target);
		if (rowTotal > 0d && columnTotal > 0d)
		{
			foreach (CountFitControl control in columnControls)
			{
				control.Target *= rowTotal / columnTotal;
			}
		}

		state.Controls = rowControls.Concat(columnControls).ToList();
		state.ControlSelector = s => CreateStationControl(s);
		Func<IEnumerable<FitStation>, CountFitResult> solve = state.Solve;
		Action<FitStation, string> reject = state.Reject;
		// Built after scaling, so the soft targets hold scaled values. ToDictionary throws if two
		// controls map to the same key.
		state.HardTargets = rowControls.ToDictionary(c => state.GetRowKey(c), c => c.Target);
		state.SoftTargets = columnControls.ToDictionary(c => state.GetColumnKey(c), c => c.Target);

		// Loops over a snapshot, so the loop stays valid if reject changes the station list.
		foreach (FitStation candidate in state.Stations.ToList())
		{
			double rowCapacity = candidate.PathIndices.Select(k => state.OpenCells[k].Item1).Distinct().Sum(r => state.GetHardTarget(r));
			double columnCapacity = candidate.PathIndices.Select(k => state.OpenCells[k].Item2).Distinct().Sum(c => state.GetSoftTarget(c));
			// The variables can carry no more than the smaller of the row and column targets they
			// touch, plus the constant shared flow. With rows 400, columns 350 and shared 100, the
			// reachable flow is 450, so a target of 460 is rejected.
			double reachable = Math.Min(rowCapacity, columnCapacity) + candidate.SharedFlow;
			if (candidate.Station.Target > reachable + 0.01)
			{
				reject(candidate, string.Format(CultureInfo.InvariantCulture, RuntimeGuard.Lookup(1924635322), reachable));
			}
		}

		foreach (FitStation candidate in state.Stations.ToList())
		{
			// Each surviving station is solved alone first. A result that is not valid and
			// converged rejects the station before the joint solve.
			CountFitResult single = solve(new[] { candidate });
			if (!single.IsValid || !single.Converged)
			{
				reject(candidate, RuntimeGuard.Lookup(1924635162));
			}
		}

		while (state.Stations.Count > 0)
		{
			// On success, variable k is written into its cell of the clone and every remaining
			// station is listed as met. Otherwise the worst station is rejected and the solve runs
			// again.
			CountFitResult result = solve(state.Stations);
			if (result.IsValid && result.Converged)
			{
				for (int k = 0; k < state.OpenCells.Count; k++)
				{
					state.Result.Values[state.OpenCells[k].Item1, state.OpenCells[k].Item2] = result.Values[k];
				}
				state.Result.GetItems().AddRange(state.Stations.Select(s => s.Station));
				break;
			}

			// OrderByDescending is stable, so ties drop the earliest station in list order.
			FitStation worst = state.Stations.OrderByDescending(s => state.GetResidual(result, s)).First();
			reject(worst, RuntimeGuard.Lookup(1924635225));
		}

		return state.Result;
	}

	/// <summary>
	/// 拟合过程的共享数据
	/// </summary>
	private sealed partial class FitState
	{
		public double[,] Matrix;
		public List<Tuple<int, int>> OpenCells;
		public double[] CellWeights;
		public List<CountFitControl> Controls;
		public Func<FitStation, CountFitControl> ControlSelector;
		public ValidationReport3 Result;
		public List<FitStation> Stations;
		/// <summary>
		/// Row targets keyed through GetRowKey; the column targets below are keyed through
		/// GetColumnKey.
		/// </summary>
		public Dictionary<int, double> HardTargets;
		public Dictionary<int, double> SoftTargets;

		/// <summary>
		/// The seed of variable k is the matrix value of its open cell.
		/// </summary>
		internal double GetCellWeight(Tuple<int, int> cell)
		{
			return Matrix[cell.Item1, cell.Item2];
		}

		/// <summary>
		/// Fits the open cells to the row and column controls plus one control per given station.
		/// </summary>
		internal CountFitResult Solve(IEnumerable<FitStation> stations)
		{
			List<CountFitControl> controls = Controls.Concat(stations.Select(ControlSelector)).ToList();
			return CountFitSolver.Fit(CellWeights, controls, null, System.Threading.CancellationToken.None, null);
		}

		/// <summary>
		/// Drops the station from the fit and reports it with the reason.
		/// </summary>
		internal void Reject(FitStation station, string message)
		{
			Stations.Remove(station);
			Result.GetNamedIssues().Add(new KeyValuePair<TargetCounter, string>(station.Station, message));
		}

		/// <summary>
		/// A row control's cells all lie in one row; its key is that row index.
		/// </summary>
		internal int GetRowKey(CountFitControl control)
		{
			return OpenCells[control.VariableIndices[0]].Item1;
		}

		internal int GetColumnKey(CountFitControl control)
		{
			return OpenCells[control.VariableIndices[0]].Item2;
		}

		internal double GetHardTarget(int row)
		{
			return HardTargets[row];
		}

		internal double GetSoftTarget(int column)
		{
			return SoftTargets[column];
		}

		/// <summary>
		/// How far the fitted flow through the station misses its target.
		/// </summary>
		internal double GetResidual(CountFitResult result, FitStation station)
		{
			return Math.Abs(station.PathIndices.Sum(k => result.Values[k]) + station.SharedFlow - station.Station.Target);
		}
	}

	/// <summary>
	/// A soft control asking the station's variables for its target net of the shared flow.
	/// </summary>
	private static CountFitControl CreateStationControl(FitStation station)
	{
		return new CountFitControl
		{
			Name = station.Station.Name,
			Target = station.Station.Target - station.SharedFlow,
			IsHard = false,
			VariableIndices = station.PathIndices.ToList()
		};
	}

	/// <summary>
	/// Express-lane paths carry no stations, as BuildDetectorFlowMap leaves their cells out of the
	/// link flows the stations are compared with.
	/// </summary>
	private static bool IsCountPath(FreewayPathDefinition path)
	{
		return path != null && path.PathType != FreewayPathType.ExpressLanes;
	}

	/// <summary>
	/// A station already stands on the connector when its sequence is the connector's id.
	/// </summary>
	private static bool MatchesConnector(TargetCounter station, IdEntryPair<long?, bool> connector)
	{
		return connector.Id.HasValue && station.GetSequence() == connector.Id.Value;
	}

	/// <summary>
	/// 参与拟合的计数断面
	/// </summary>
	private sealed class FitStation
	{
		public TargetCounter Station;
		/// <summary>
		/// Flow from cells that are not variables but cross this station's connector. It stays
		/// constant while solving.
		/// </summary>
		public double SharedFlow;
		/// <summary>
		/// Indices into OpenCells, and so into the solver's variable vector.
		/// </summary>
		public readonly List<int> PathIndices = new List<int>();
	}
}
