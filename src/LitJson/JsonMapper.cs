/*
 * Declares member metadata and the delegates for custom export, import and wrapper creation;
 * exporters and importers each have an untyped internal form and a generic public form.
 */
using System;
using System.Reflection;


namespace LitJson
{
internal struct PropertyMetadata
{
    public MemberInfo Info;
    public bool       IsField;
    public Type       Type;
}


internal delegate void ExporterFunc (object obj, JsonWriter writer);
public   delegate void ExporterFunc<T> (T obj, JsonWriter writer);

internal delegate object ImporterFunc (object input);
public   delegate TValue ImporterFunc<TJson, TValue> (TJson input);

public delegate IJsonWrapper WrapperFactory ();
}
