using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

/// <summary>
/// 边对象类
/// </summary>
internal sealed class Link2
{
    private double _slack = 0;
    private double _delay = 0;
    private double _reserve = 0;
    private double _penalty = 0;
    private double _toll = 0;
    private double _surcharge = 0;
    private int _lanes = 0;
    private bool _enabled = false;
    private double _tax = 0;
    private Dictionary<long, bool> _flags = new Dictionary<long, bool>();
    private Dictionary<long, double> _costsByNode = new Dictionary<long, double>();
    private double _gradient = 0;
    private double _share = 0;
    private double _residual = 0;
    private Dictionary<long, double> _weightsByNode = new Dictionary<long, double>();
    private Dictionary<string, double> _attributes = new Dictionary<string, double>();

    public long FromNode { get; set; }
    public long ToNode { get; set; }
    public string Name { get; set; }
    public double Cost { get; set; } = 0;
    public double Flow { get; set; } = 0;
    public double Count { get; set; } = 0;
    public double FreeFlowTime { get; set; } = 0;
    public double Capacity { get; set; } = 0;
    public double Alpha { get; set; } = 0.15;
    public double Beta { get; set; } = 4;
    public double Length { get; set; } = 0;


    public Link2()
    {
    }

    public Link2(long fromNode, long toNode, double capacity, double length, double freeFlowTime, double alpha, double beta, double roughness, double beta1, int id)
    {
        FromNode = fromNode;
        ToNode = toNode;
        Capacity = capacity;
        Length = length;
        FreeFlowTime = freeFlowTime;
        Alpha = alpha;
        Beta = beta;
        SetToll(roughness);
        SetPenalty(beta1);
        SetLanes(id);
    }

    public double GetSlack()
    {
        return _slack;
    }

    public void SetSlack(double value)
    {
        _slack = value;
    }

    public double GetDelay()
    {
        return _delay;
    }

    public void SetDelay(double value)
    {
        _delay = value;
    }

    public double GetReserve()
    {
        return _reserve;
    }

    public void SetReserve(double value)
    {
        _reserve = value;
    }

    public double GetPenalty()
    {
        return _penalty;
    }

    public void SetPenalty(double value)
    {
        _penalty = value;
    }

    public double GetToll()
    {
        return _toll;
    }

    public void SetToll(double value)
    {
        _toll = value;
    }

    public double GetSurcharge()
    {
        return _surcharge;
    }

    public void SetSurcharge(double value)
    {
        _surcharge = value;
    }

    public int GetLanes()
    {
        return _lanes;
    }

    public void SetLanes(int value)
    {
        _lanes = value;
    }

    public bool GetEnabled()
    {
        return _enabled;
    }

    public void SetEnabled(bool value)
    {
        _enabled = value;
    }

    public double GetTax()
    {
        return _tax;
    }

    public void SetTax(double value)
    {
        _tax = value;
    }

    public Dictionary<long, bool> GetFlags()
    {
        return _flags;
    }

    public void SetFlags(Dictionary<long, bool> value)
    {
        _flags = value;
    }

    public Dictionary<long, double> GetCostsByNode()
    {
        return _costsByNode;
    }

    public void SetCostsByNode(Dictionary<long, double> value)
    {
        _costsByNode = value;
    }

    public double GetGradient()
    {
        return _gradient;
    }

    public void SetGradient(double value)
    {
        _gradient = value;
    }

    public double GetShare()
    {
        return _share;
    }

    public void SetShare(double value)
    {
        _share = value;
    }

    public double GetResidual()
    {
        return _residual;
    }

    public void SetResidual(double value)
    {
        _residual = value;
    }

    public Dictionary<long, double> GetWeightsByNode()
    {
        return _weightsByNode;
    }

    public void SetWeightsByNode(Dictionary<long, double> value)
    {
        _weightsByNode = value;
    }

    public Dictionary<string, double> GetAttributes()
    {
        return _attributes;
    }

    public void SetAttributes(Dictionary<string, double> value)
    {
        _attributes = value;
    }

    public void EnsureFlag(long origin)
    {
        if (_flags.ContainsKey(origin))
        {
            _flags[origin] = false;
        }
        else
        {
            _flags.Add(origin, false);
        }
    }

    public void EnsureCost(long origin)
    {
        if (_costsByNode.ContainsKey(origin))
        {
            _costsByNode[origin] = 0;
        }
        else
        {
            _costsByNode.Add(origin, 0);
        }
    }

    public void EnsureWeight(long origin)
    {
        if (_weightsByNode.ContainsKey(origin))
        {
            _weightsByNode[origin] = 0;
        }
        else
        {
            _weightsByNode.Add(origin, 0);
        }
    }

    public void ResetCostIfBelow(long origin, double threshold)
    {
        if (_costsByNode.ContainsKey(origin) && _costsByNode[origin] < threshold)
        {
            _costsByNode[origin] = 0;
        }
    }

    public double ComputeCost(CostFunctionKind do_type, bool do_symmetric)
    {
        double volume = -1;
        if (do_symmetric)
        {
            switch (do_type)
            {
                case CostFunctionKind.Bpr:
                    return FreeFlowTime * Alpha * Beta / Capacity * Math.Pow(Flow / Capacity, Beta - 1);
                case CostFunctionKind.DeterministicINFORMS:
                    return FreeFlowTime * Alpha * Beta * (Beta - 1) / Math.Pow(Capacity, Beta) * Math.Pow(Flow, (Beta - 2));
            }
        }

        if (Capacity <= 0)
        {
            volume = double.PositiveInfinity;
        }
        else
        {
            switch (do_type)
            {
                case CostFunctionKind.TrafficEquilibrium:
                    if (Flow <= 0)
                    {
                        volume = FreeFlowTime + _surcharge;
                    }
                    else
                    {
                        volume = _surcharge + FreeFlowTime * (1 + Alpha * Math.Pow(Flow / Capacity, Beta));
                    }
                    break;
                case CostFunctionKind.Bpr:
                    if (Flow <= 0)
                    {
                        if (Beta != 0)
                        {
                            volume = 0;
                        }
                        else
                        {
                            volume = FreeFlowTime * Alpha / Capacity;
                        }
                    }
                    else
                    {
                        volume = FreeFlowTime * Alpha * Beta / Capacity * Math.Pow(Flow / Capacity, Beta - 1);
                    }
                    break;
                case CostFunctionKind.Bpr2:
                    if (Flow <= 0)
                    {
                        volume = 0;
                    }
                    else
                    {
                        volume = Flow * (_surcharge + FreeFlowTime * (1 + Alpha / (Beta + 1) * Math.Pow(Flow / Capacity, Beta)));
                    }
                    break;
                case CostFunctionKind.DeterministicINFORMS:
                    if (Flow <= 0)
                    {
                        volume = 0;
                    }
                    else
                    {
                        volume = FreeFlowTime * Alpha * Beta * (Beta - 1) / Math.Pow(Capacity, Beta) * Math.Pow(Flow, (Beta - 2));
                    }
                    break;
                case CostFunctionKind.XuCarey:
                    volume = FreeFlowTime * (1 + Alpha * (1 + Beta) * Math.Pow(Flow / Capacity, Beta));
                    break;
                default:
                    volume = -1;
                    break;
            }
        }

        return volume;
    }
}

internal sealed class DecimalFormatConverter : IValueConverter
{
    private readonly int _unit;

    public DecimalFormatConverter(int unit)
    {
        _unit = unit;
    }

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (!(value is double number))
        {
            return StringTable.Lookup(114311449);
        }

        return UnitConverter.Convert(number, _unit).ToString(StringTable.Lookup(114312955), culture);
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        return Binding.DoNothing;
    }
}
