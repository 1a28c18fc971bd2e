/*
 * Holds one observed through-flow calibration target as a bindable object. Each setter compares
 * the new value with its field and only stores it and raises PropertyChanged when it differs. The
 * collected target, matched OD pairs and status are evaluation results that the XML serializer
 * skips and only this assembly can set.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;

namespace VHelper
{
  #region Public class

  /// <summary>
  /// Stores one manually defined observed through-flow calibration target and
  /// its latest evaluation summary.
  /// </summary>
  public sealed class ArterialObservedFlowDefinition : INotifyPropertyChanged
  {
    #region Public properties

    public ArterialObservedFlowDefinition() { }

    public int Id
    {
      get
      {
        return _Id;
      }
      set
      {
        // Returning on an equal value means reassigning the same Id raises no PropertyChanged, so
        // bound views are not refreshed needlessly.
        if (_Id == value)
        {
          return;
        }

        _Id = value;
        OnPropertyChanged(nameof(Id));
      }
    }

    public bool IsEnabled
    {
      get => _IsEnabled;
      set
      {
        if (_IsEnabled == value)
        {
          return;
        }
        _IsEnabled = value; OnPropertyChanged(nameof(IsEnabled));
      }
    }

    public string Name
    {
      get => _Name;
      set
      {
        // Ordinal comparison counts two nulls as equal and is case-sensitive, so changing only a
        // letter's case still raises a notification.
        if (string.Equals(_Name, value, StringComparison.Ordinal))
        {
          return;
        }
        _Name = value; OnPropertyChanged(nameof(Name));
      }
    }

    public ArterialObservedElementType ElementType
    {
      get => _ElementType;
      set
      {
        if (_ElementType == value)
        {
          return;
        }
        _ElementType = value; OnPropertyChanged(nameof(ElementType));
      }
    }

    public long ElementId
    {
      get => _ElementId;
      set
      {
        if (_ElementId == value)
        {
          return;
        }
        _ElementId = value; OnPropertyChanged(nameof(ElementId));
      }
    }

    /// <summary>
    /// Skipped by XmlSerializer, so after loading this is null until evaluation sets it again.
    /// </summary>
    [XmlIgnore]
    public double? CollectedTarget
    {
      get => _CollectedTarget;
      internal set {
        if (_CollectedTarget == value)
        {
          return;
        }
        _CollectedTarget = value; OnPropertyChanged(nameof(CollectedTarget));
      }
    }

    [XmlIgnore]
    public string MatchedODPairs
    {
      get => _MatchedODPairs;
      internal set
      {
        if (string.Equals(_MatchedODPairs, value, StringComparison.Ordinal))
        {
          return;
        }
        _MatchedODPairs = value; OnPropertyChanged(nameof(MatchedODPairs));
      }
    }

    [XmlIgnore]
    public string Status
    {
      get => _Status;
      internal set
      {
        if (string.Equals(_Status, value, StringComparison.Ordinal))
        {
          return;
        }
        _Status = value; OnPropertyChanged(nameof(Status));
      }
    }

    public override string ToString()
    {
      // A null, empty or whitespace-only name falls back to the element type and id joined by a
      // colon.
      return string.IsNullOrWhiteSpace(Name)
        ? $"{ElementType}:{ElementId}"
        : Name;
    }

    #endregion Public properties

    #region Public events

    public event PropertyChangedEventHandler PropertyChanged;

    #endregion Public events

    #region Private members

    private int _Id;

    /// <summary>
    /// New definitions start enabled.
    /// </summary>
    private bool _IsEnabled = true;

    private string _Name;

    private ArterialObservedElementType _ElementType;

    private long _ElementId;

    private double? _CollectedTarget;

    private string _MatchedODPairs;

    private string _Status;

    private void OnPropertyChanged(string propertyName)
    {
      // Copying the delegate to a local first keeps a handler removed on another thread between
      // the check and the call from causing a null reference.
      var handler = PropertyChanged;
      if (handler != null)
      {
        handler.Invoke(this, new PropertyChangedEventArgs(propertyName));
      }
    }

    #endregion Private members
  }

  #endregion Public class
}
