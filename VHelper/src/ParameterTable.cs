/*
 * Builds a table of value ranges for each section of the driving-behaviour parameter catalog, read
 * from an application settings source. FromSettings and FromDefaultSettings differ only in which
 * settings object answers the lookups, and both go through Create. Each settings key is the
 * section name plus a fixed suffix. Only the two sections picked by IsSpecialType also read
 * adjustable and locked flags.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VHelper.Properties;

/// <summary>
/// 参数表 - 按驾驶行为参数段保存取值范围与调整状态
/// </summary>
internal sealed class ParameterTable
{
    /// <summary>
    /// Keyed by section name with ordinal comparison, so the case must match exactly. An unknown
    /// section makes the indexer throw KeyNotFoundException.
    /// </summary>
    private readonly Dictionary<string, ParameterEntry> _settings =
        new Dictionary<string, ParameterEntry>(StringComparer.Ordinal);

    /// <summary>
    /// Private, so every instance comes from Create with one entry for each catalog section.
    /// </summary>
    private ParameterTable()
    {
    }

    /// <summary>
    /// 内部类 - 存储单个参数段的取值范围与状态
    /// </summary>
    internal sealed class ParameterEntry
    {
        /// <summary>
        /// Minimum and Maximum are copied as read from settings, and Create does not compare them.
        /// </summary>
        internal double Minimum;
        internal double Maximum;
        /// <summary>
        /// For sections other than the two special ones, both flags are always false.
        /// </summary>
        internal bool IsAdjustable;
        internal bool IsLocked;
    }

    /// <summary>
    /// 判断是否为特殊类型的参数段
    /// </summary>
    internal static bool IsSpecialType(string sectionName)
    {
        // Exact string equality against two fixed names. Only these sections make Create read the
        // flag settings.
        return sectionName == RuntimeGuard.Lookup(1924552808) ||
               sectionName == RuntimeGuard.Lookup(1924562290);
    }

    /// <summary>
    /// 通过索引访问参数段设置
    /// </summary>
    [System.Runtime.CompilerServices.IndexerName("Entries")]
    internal ParameterEntry this[string sectionName] => _settings[sectionName];

    /// <summary>
    /// 从应用程序设置加载所有参数段配置
    /// </summary>
    internal static ParameterTable FromSettings(Settings settings)
    {
        // Rejecting null here stops the failure from surfacing later, inside the lookup lambda
        // during Create.
        if (settings == null)
        {
            throw new ArgumentNullException(RuntimeGuard.Lookup(1924552786));
        }

        // Each value passes through the settings indexer. The casts in Create need it to box as
        // double or bool, or they throw InvalidCastException.
        return Create(propertyName => settings[propertyName]);
    }

    /// <summary>
    /// 从默认设置加载参数段配置
    /// </summary>
    internal static ParameterTable FromDefaultSettings()
    {
        return Create(propertyName => Settings.Default[propertyName]);
    }

    /// <summary>
    /// 基于提供的设置值工厂创建参数表
    /// </summary>
    private static ParameterTable Create(Func<string, object> settingValueFactory)
    {
        var table = new ParameterTable();

        // If two catalog parameters share a section name, the later one overwrites the earlier
        // entry.
        foreach (BehaviorParameter parameter in DrivingBehaviorCatalog.DefaultParameters)
        {
            string sectionName = parameter.GetSectionName();
            bool isSpecialType = IsSpecialType(sectionName);

            // The && short-circuits, so ordinary sections never read flag settings and need no
            // such entries.
            table._settings[sectionName] = new ParameterEntry
            {
                Minimum = (double)settingValueFactory(sectionName + RuntimeGuard.Lookup(1924552775)),
                Maximum = (double)settingValueFactory(sectionName + RuntimeGuard.Lookup(1924553140)),
                IsAdjustable = isSpecialType &&
                               (bool)settingValueFactory(sectionName + RuntimeGuard.Lookup(1924553125)),
                IsLocked = isSpecialType &&
                           (bool)settingValueFactory(sectionName + RuntimeGuard.Lookup(1924553117))
            };
        }

        return table;
    }
}
