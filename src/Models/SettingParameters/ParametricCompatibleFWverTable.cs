/*
 * Holds a process-wide table, keyed by property name, of each property in the executing assembly
 * tagged with ParametricReleaseFWVersionAttribute, giving its release firmware version and default
 * value. CreateTable fills it by reflection once; every lookup indexes the same static dictionary,
 * so it must run before them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using Prism.Ioc;
using DigitalMicrophoneManager.Domains;
using DigitalMicrophoneManager.Extensions;
using DigitalMicrophoneManager.Models.Extensions;
using DigitalMicrophoneManager.Models.Network;

namespace DigitalMicrophoneManager.Models.SettingParameters;

public class ParametricCompatibleFWverTable
{
    public struct PropertyMetaData
    {
        public PropertyInfo Property;
        public string CompatibleFWVersion;
        public object DefaultValue;
        //UnitTest用
        public Type TypeInfo;
    }
    
    public static Dictionary<string, PropertyMetaData> CompatibilityParams { get; private set; } = new();
    
    public static void CreateTable()
    {
        // Returns at once when the table already has entries, so later calls keep the first
        // result.
        if (CompatibilityParams.Count > 0)
            return;

        // GetProperties covers public properties of every type; keys are bare property names, so
        // two tagged properties sharing a name make Add throw ArgumentException.
        var parameterList = Assembly.GetExecutingAssembly().GetTypes()
            .SelectMany(t => t.GetProperties())
            .Where(p => p.GetCustomAttributes(typeof(ParametricReleaseFWVersionAttribute), false).Any())
            .ToList();
        
        foreach (var property in parameterList)
        {
            var attr = Array.Find(Attribute.GetCustomAttributes(property), p => p.GetType() == typeof(ParametricReleaseFWVersionAttribute));
            if(attr is not ParametricReleaseFWVersionAttribute customAttr)
                return;

            CompatibilityParams.Add(property.Name, new PropertyMetaData
            {
                Property = property,
                CompatibleFWVersion = customAttr.CompatibleFWVersion,
                DefaultValue = customAttr.DefaultValue,
                TypeInfo = property.PropertyType,
            });
        }
    }

    public static string GetCompatibleFWVersionByName(string propertyName)
    {
        // Throws KeyNotFoundException for a name not in the table.
        return CompatibilityParams[propertyName].CompatibleFWVersion;
    }

    public string GetCompatibleFwVersionByProperty<T>(Expression<Func<T>> expression)
    {
        if(expression is null)
            throw new ArgumentNullException();

        // The expression must be a direct property access; only the property name is used for the
        // lookup.
        PropertyInfo property = (PropertyInfo)((MemberExpression)expression.Body).Member;
        return GetCompatibleFWVersionByName(property.Name);
    }
    
    public object GetDefaultValueFromName(string propertyName)
    {
        return CompatibilityParams[propertyName].DefaultValue;
    }

    public static List<string> GetCompatiFWVersionList()
    {
        return CompatibilityParams.Select(x => x.Value.CompatibleFWVersion).Distinct().ToList();
    }
    
    public static List<KeyValuePair<string, PropertyMetaData>> GetUnsupportedPropertyList(IATNDDeviceNetworkService networkService)
    {
        // Same filter HasUnsupportedValue applies: entries whose version compares above the device
        // firmware.
        return CompatibilityParams.Where(x => networkService.FirmwareVersion.Value.CompareVersion(x.Value.CompatibleFWVersion) < 0).ToList();
    }

    public static ParametricCompatibleFWverTable Instance => ContainerLocator.Container.Resolve<ParametricCompatibleFWverTable>();
}
