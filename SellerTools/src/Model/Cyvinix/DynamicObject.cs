/*
 * Wraps an ExpandoObject so callers can add, read and overwrite its members by string name through
 * its dictionary view. Members can include Action delegates stored under a method name.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;

namespace SellerTools.Model.Cyvinix;

public class DynamicObject
{
    public dynamic Instance;

    public DynamicObject(ExpandoObject expando)
    {
        this.Instance = expando;
    }

    public DynamicObject()
    {
        this.Instance = new ExpandoObject();
    }

    /// <summary>
    /// Dictionary Add throws if the name already exists; use SetProperty to replace a value.
    /// </summary>
    public void AddProperty(string name, object value) => ((IDictionary<string, object>)Instance).Add(name, value);

    /// <summary>
    /// Returns null for a missing name instead of throwing, which also matches a member stored with
    /// a null value.
    /// </summary>
    public object GetProperty(string name)
    {
        if (((IDictionary<string, object>)Instance).ContainsKey(name))
        {
            return ((IDictionary<string, object>)Instance)[name];
        }
        return null;
    }

    /// <summary>
    /// The indexer adds the name when it is absent and replaces the value otherwise.
    /// </summary>
    public void SetProperty(string name, object value) => ((IDictionary<string, object>)Instance)[name] = value;

    public void AddMethod(Action methodBody, string methodName) => AddProperty(methodName, methodBody);
}
