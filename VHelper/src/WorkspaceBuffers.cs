/*
 * Holds shared scratch storage: five numeric arrays and six lists of boolean masks. The
 * constructor sizes each array at 16 and fills each list with 16 masks of 16 flags. Internal
 * setters swap in other instances, and public getters hand out the live references, so writes made
 * through a getter change the stored data. Initialize resets in place.
 */
using System;
using System.Collections.Generic;

public sealed class WorkspaceBuffers : ComponentBase
{
	public WorkspaceBuffers()
	{
		this.scores = new double[16];
		this.weights = new double[16];
		this.thresholds = new double[16];
		this.rates = new double[16];
		this.counts = new int[16];
		this.activeMasks = new List<bool[]>();
		this.visitedMasks = new List<bool[]>();
		this.frontierMasks = new List<bool[]>();
		this.closedMasks = new List<bool[]>();
		this.blockedMasks = new List<bool[]>();
		this.reachMasks = new List<bool[]>();
		// Gives each mask list 16 rows of 16 flags, a 16 by 16 grid per list.
		int num = 0;
		while (num < 16)
		{
			this.activeMasks.Add(new bool[16]);
			this.visitedMasks.Add(new bool[16]);
			this.frontierMasks.Add(new bool[16]);
			this.closedMasks.Add(new bool[16]);
			this.blockedMasks.Add(new bool[16]);
			this.reachMasks.Add(new bool[16]);
			num++;
		}
	}

	/// <summary>
	/// Stores the given array itself, not a copy, and its length need not be 16. Initialize later
	/// clears whatever array is stored here, so a null passed here makes that call throw.
	/// </summary>
	internal void SetScores(double[] d)
	{
		this.scores = d;
	}

	/// <summary>
	/// Returns the stored array, so a caller's edits are seen by every other holder of it.
	/// </summary>
	public double[] GetScores()
	{
		return this.scores;
	}

	internal void SetWeights(double[] d)
	{
		this.weights = d;
	}

	public double[] GetWeights()
	{
		return this.weights;
	}

	internal void SetThresholds(double[] d)
	{
		this.thresholds = d;
	}

	public double[] GetThresholds()
	{
		return this.thresholds;
	}

	internal void SetRates(double[] d)
	{
		this.rates = d;
	}

	public double[] GetRates()
	{
		return this.rates;
	}

	internal void SetCounts(int[] xd)
	{
		this.counts = xd;
	}

	public int[] GetCounts()
	{
		return this.counts;
	}

	/// <summary>
	/// Replaces the list reference; the mask setters below work the same way.
	/// </summary>
	internal void SetActiveMasks(List<bool[]> list)
	{
		this.activeMasks = list;
	}

	public List<bool[]> GetActiveMasks()
	{
		return this.activeMasks;
	}

	internal void SetVisitedMasks(List<bool[]> list)
	{
		this.visitedMasks = list;
	}

	public List<bool[]> GetVisitedMasks()
	{
		return this.visitedMasks;
	}

	internal void SetFrontierMasks(List<bool[]> list)
	{
		this.frontierMasks = list;
	}

	public List<bool[]> GetFrontierMasks()
	{
		return this.frontierMasks;
	}

	internal void SetClosedMasks(List<bool[]> list)
	{
		this.closedMasks = list;
	}

	public List<bool[]> GetClosedMasks()
	{
		return this.closedMasks;
	}

	internal void SetBlockedMasks(List<bool[]> list)
	{
		this.blockedMasks = list;
	}

	public List<bool[]> GetBlockedMasks()
	{
		return this.blockedMasks;
	}

	internal void SetReachMasks(List<bool[]> list)
	{
		this.reachMasks = list;
	}

	public List<bool[]> GetReachMasks()
	{
		return this.reachMasks;
	}

	/// <summary>
	/// Arrays are zeroed but keep their length. Mask lists drop from 16 rows to none, so code that
	/// indexes rows after this must add them first.
	/// </summary>
	internal override void Initialize()
	{
		Array.Clear(this.scores, 0, this.scores.Length);
		Array.Clear(this.weights, 0, this.weights.Length);
		Array.Clear(this.thresholds, 0, this.thresholds.Length);
		Array.Clear(this.rates, 0, this.rates.Length);
		Array.Clear(this.counts, 0, this.counts.Length);
		this.activeMasks.Clear();
		this.visitedMasks.Clear();
		this.frontierMasks.Clear();
		this.closedMasks.Clear();
		this.blockedMasks.Clear();
		this.reachMasks.Clear();
	}

	private double[] scores;

	private double[] weights;

	private double[] thresholds;

	private double[] rates;

	private int[] counts;

	private List<bool[]> activeMasks;

	private List<bool[]> visitedMasks;

	private List<bool[]> frontierMasks;

	private List<bool[]> closedMasks;

	private List<bool[]> blockedMasks;

	private List<bool[]> reachMasks;
}
