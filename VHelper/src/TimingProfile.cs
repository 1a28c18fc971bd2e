/*
 * Reduces a map of key values to cumulative amounts down to one representative key. Name and ID
 * are plain fields. GetMinKey, GetMaxKey and GetWeightedMean all read the current dictionary.
 * GetWeightedMean hands off to ComputeWeightedMean, which sorts the entries by key and weights
 * each rise of the amount by the midpoint of its key interval.
 */
using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// 带名称与编号的数值分布，键为取值，值为累计量。
/// </summary>
public sealed class TimingProfile
{
    private string _name;

    private int _id;

    private Dictionary<double, double> _groupItems = new Dictionary<double, double>();

    /// <summary>名称。</summary>
    public string Name
    {
        get => _name;
        set => _name = value;
    }

    /// <summary>标识。</summary>
    public int ID
    {
        get => _id;
        set => _id = value;
    }

    /// <summary>获取取值到累计量的对应表。</summary>
    public Dictionary<double, double> GetValues()
    {
        return _groupItems;
    }

    /// <summary>设置取值到累计量的对应表。</summary>
    public void SetValues(Dictionary<double, double> value)
    {
        _groupItems = value;
    }

    /// <summary>获取最小的键。</summary>
    public double GetMinKey()
    {
        // Enumerable.Min and Max throw on an empty dictionary, while GetWeightedMean returns NaN
        // in that case.
        return GetValues().Keys.Min();
    }

    /// <summary>获取最大的键。</summary>
    public double GetMaxKey()
    {
        return GetValues().Keys.Max();
    }

    /// <summary>按累计量计算键的加权平均值。</summary>
    public double GetWeightedMean()
    {
        return ComputeWeightedMean(GetValues());
    }

    /// <summary>按累计量计算键的加权平均值。</summary>
    /// <param name="timingsToPlanClass">键为取值、值为累计量的字典。</param>
    /// <returns>加权平均值；字典为空时为 NaN。</returns>
    internal static double ComputeWeightedMean(IDictionary<double, double> timingsToPlanClass)
    {
        double result;
        if (timingsToPlanClass == null || timingsToPlanClass.Count == 0)
            result = double.NaN;
        else
        {
            var list = timingsToPlanClass.OrderBy(x => x.Key).ToList();
            var szRaw = list[0].Key;
            var szTotal = list[list.Count - 1].Key;
            var szLast = list[list.Count - 1].Value;
            // With a single entry, or with a last amount that is zero, negative or NaN, the result
            // is the midpoint of the lowest and highest key. Otherwise the running maximum is at
            // least the last amount, so it is above zero and the division below is safe.
            if (list.Count == 1 || !(szLast > 0))
                result = (szRaw + szTotal) / 2;
            else
            {
                var szNullable = Math.Max(0, list[0].Value) * szRaw;
                var szRepresentativeMinimum = Math.Max(0, list[0].Value);
                for (var i = 1 ; i < list.Count ; i++)
                {
                    // Only rises above the highest amount seen so far count, so a dip adds
                    // nothing. For example, {10:2, 20:5, 30:5} gives 2*10 = 20, then 3*15 = 45,
                    // then 0, so the result is 65 / 5 = 13.
                    var span = Math.Max(0, list[i].Value - szRepresentativeMinimum);
                    szNullable += span * (list[i - 1].Key + list[i].Key) / 2;
                    szRepresentativeMinimum = Math.Max(szRepresentativeMinimum, list[i].Value);
                }
                result = szNullable / szRepresentativeMinimum;
            }
        }
        return result;
    }
}
