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

	internal void SetScores(double[] d)
	{
		this.scores = d;
	}

	public double[] GetScores()
	{
		double[] result = this.scores;
		return result;
	}

	internal void SetWeights(double[] d)
	{
		this.weights = d;
	}

	public double[] GetWeights()
	{
		double[] result = this.weights;
		return result;
	}

	internal void SetThresholds(double[] d)
	{
		this.thresholds = d;
	}

	public double[] GetThresholds()
	{
		double[] result = this.thresholds;
		return result;
	}

	internal void SetRates(double[] d)
	{
		this.rates = d;
	}

	public double[] GetRates()
	{
		double[] result = this.rates;
		return result;
	}

	internal void SetCounts(int[] xd)
	{
		this.counts = xd;
	}

	public int[] GetCounts()
	{
		int[] result = this.counts;
		return result;
	}

	internal void SetActiveMasks(List<bool[]> list)
	{
		this.activeMasks = list;
	}

	public List<bool[]> GetActiveMasks()
	{
		List<bool[]> result = this.activeMasks;
		return result;
	}

	internal void SetVisitedMasks(List<bool[]> list)
	{
		this.visitedMasks = list;
	}

	public List<bool[]> GetVisitedMasks()
	{
		List<bool[]> result = this.visitedMasks;
		return result;
	}

	internal void SetFrontierMasks(List<bool[]> list)
	{
		this.frontierMasks = list;
	}

	public List<bool[]> GetFrontierMasks()
	{
		List<bool[]> result = this.frontierMasks;
		return result;
	}

	internal void SetClosedMasks(List<bool[]> list)
	{
		this.closedMasks = list;
	}

	public List<bool[]> GetClosedMasks()
	{
		List<bool[]> result = this.closedMasks;
		return result;
	}

	internal void SetBlockedMasks(List<bool[]> list)
	{
		this.blockedMasks = list;
	}

	public List<bool[]> GetBlockedMasks()
	{
		List<bool[]> result = this.blockedMasks;
		return result;
	}

	internal void SetReachMasks(List<bool[]> list)
	{
		this.reachMasks = list;
	}

	public List<bool[]> GetReachMasks()
	{
		List<bool[]> result = this.reachMasks;
		return result;
	}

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
