/*
 * Holds a target object with a required double getter and setter, an optional second getter and
 * setter, and mutable Kind, ID, id callback and RuleBase attachment, all exposed through plain
 * accessors.
 */
using System;

internal sealed class ValueBinding
{
    private readonly object target;
    private readonly Func<double> valueGetter;
    private readonly Action<double> valueSetter;
    private readonly Func<double> optionalGetter;
    private readonly Action<double> optionalSetter;
    private string kind;
    private long id;
    private Action<long> idSetter;
    private RuleBase attachment;

    /// <summary>
    /// The optional delegates default to null and no argument is checked, so any getter or setter
    /// returned below may be null and should be tested before it is invoked.
    /// </summary>
    public ValueBinding(object obj, Func<double> currentValue, Action<double> applyValue, Func<double> defaultValue = null, Action<double> bindValue = null)
    {
        target = obj;
        valueGetter = currentValue;
        valueSetter = applyValue;
        optionalGetter = defaultValue;
        optionalSetter = bindValue;
    }

    public object GetTarget()
    {
        return target;
    }

    public Func<double> GetValueGetter()
    {
        return valueGetter;
    }

    public Action<double> GetValueSetter()
    {
        return valueSetter;
    }

    public Func<double> GetOptionalGetter()
    {
        return optionalGetter;
    }

    public Action<double> GetOptionalSetter()
    {
        return optionalSetter;
    }

    public string Kind
    {
        get
        {
            return kind;
        }

        set
        {
            kind = value;
        }
    }

    /// <summary>
    /// Setting ID only stores the value; the callback stored by SetIdSetter is never invoked by
    /// this class.
    /// </summary>
    public long ID
    {
        get
        {
            return id;
        }

        set
        {
            id = value;
        }
    }

    public Action<long> GetIdSetter()
    {
        return idSetter;
    }

    public void SetIdSetter(Action<long> value)
    {
        idSetter = value;
    }

    public RuleBase GetAttachment()
    {
        return attachment;
    }

    public void SetAttachment(RuleBase value)
    {
        attachment = value;
    }
}
