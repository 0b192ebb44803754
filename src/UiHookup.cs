/*
 * Links data ids to UI elements through static per-id events: hookups register to receive value
 * updates and hide and show calls, and code elsewhere pushes a value or visibility change for an
 * id to every listener. It also keeps a set of field objects per id so callers can run an action
 * on each live one. All state is static, and since the class is generic each closed combination of
 * type arguments has its own dictionaries. Events are created lazily on first use of an id, so
 * updating or hiding an id with no listeners does nothing.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


public abstract class UiHookup<DataField, FieldType, DataType> : MonoBehaviour where DataField : IConvertible
{
    public static Dictionary<DataField, UpdateEvent<DataType>> fieldUpdaters;
    public static Dictionary<DataField, UnityEngine.Events.UnityEvent> fieldHiders;
    public static Dictionary<DataField, UnityEngine.Events.UnityEvent> fieldShowers;

    public static Dictionary<DataField, HashSet<FieldType>> registeredFields;
    /// <summary>
    /// Static scratch slots reused by RegisterDisplayField; they hold only the last registered id's
    /// events.
    /// </summary>
    static UpdateEvent<DataType> ue;
    static UnityEngine.Events.UnityEvent he;
    static UnityEngine.Events.UnityEvent se;

    public abstract void UpdateField(DataType value);
    public abstract void HideField();
    public abstract void ShowField();

    public static void RegisterDisplayField(UiHookup<DataField, FieldType, DataType> dataField, 
        FieldType field, 
        DataField type)
    {
        ue = GetUpdateEvent(type);
        ue.AddListener(dataField.UpdateField);
        // A new listener gets the id's current value at once when one exists, or always when the
        // id itself is a bool.
        if(ue.currentValue != null || type is bool)
            dataField.UpdateField(ue.currentValue);
        he = GetHideEvent(type);
        he.AddListener(dataField.HideField);
        se = GetShowEvent(type);
        se.AddListener(dataField.ShowField);
        if(registeredFields == null)
        {
            registeredFields = new Dictionary<DataField, HashSet<FieldType>>();
        }
        if (!registeredFields.ContainsKey(type))
        {
            registeredFields.Add(type, new HashSet<FieldType>());
        }
        // A field registered twice under one id is stored once.
        registeredFields[type].Add(field);
    }

    /// <summary>
    /// Removes the update, hide and show listeners, and drops from the id's set the fields of this
    /// hookup's object and the destroyed ones.
    /// </summary>
    public static void UnRegisterDisplayField(UiHookup<DataField, FieldType, DataType> field, DataField type)
    {
        GetUpdateEvent(type).RemoveListener(field.UpdateField);
        GetHideEvent(type).RemoveListener(field.HideField);
        GetShowEvent(type).RemoveListener(field.ShowField);
        if (registeredFields != null && registeredFields.ContainsKey(type))
            registeredFields[type].RemoveWhere(f => f is Component c && (!c || (field && c.gameObject == field.gameObject)));
    }

    public static void UpdateUiElement(DataField type, DataType value)
    {
        GetUpdateEvent(type).Invoke(value);
    }

    /// <summary>
    /// Returns an empty set for an id that has never been registered.
    /// </summary>
    public static HashSet<FieldType> GetUiElement(DataField type)
    {
        if(registeredFields == null || !registeredFields.ContainsKey(type))
        {
            return new HashSet<FieldType>();
        }
        // This is the stored set itself, so changes a caller makes to it change the registry.
        return registeredFields[type];
        
    }

    static HashSet<FieldType> fieldSet;
    public static void SendAction(DataField type, Action<FieldType> action)
    {
        fieldSet = GetUiElement(type);
        if (fieldSet == null)
            return;
        foreach (var item in fieldSet)
        {
            // Unity objects are tested with their overloaded bool, which is false once destroyed;
            // other items only need to be non-null.
            if(item is UnityEngine.Object unityItem ? (bool)unityItem : item != null)
                action(item);
        }
    }

    public static void HideUiElement(DataField type)
    {
        GetHideEvent(type).Invoke();
    }

    public static void ShowUiElement(DataField type)
    {
        GetShowEvent(type).Invoke();
    }

    private static UpdateEvent<DataType> GetUpdateEvent(DataField type)
    {
        // Each getter creates the dictionary and the id's event on first use and returns the same
        // event afterwards.
        if (fieldUpdaters == null)
        {
            fieldUpdaters = new Dictionary<DataField, UpdateEvent<DataType>>();
        }
        if (!fieldUpdaters.ContainsKey(type))
        {
            fieldUpdaters.Add(type, new UpdateEvent<DataType>());
        }
        return fieldUpdaters[type];
    }

    private static UnityEngine.Events.UnityEvent GetHideEvent(DataField type)
    {
        if (fieldHiders == null)
        {
            fieldHiders = new Dictionary<DataField, UnityEngine.Events.UnityEvent>();
        }
        if (!fieldHiders.ContainsKey(type))
        {
            fieldHiders.Add(type, new UnityEngine.Events.UnityEvent());
        }
        return fieldHiders[type];
    }

    private static UnityEngine.Events.UnityEvent GetShowEvent(DataField type)
    {
        if (fieldShowers == null)
        {
            fieldShowers = new Dictionary<DataField, UnityEngine.Events.UnityEvent>();
        }
        if (!fieldShowers.ContainsKey(type))
        {
            fieldShowers.Add(type, new UnityEngine.Events.UnityEvent());
        }
        return fieldShowers[type];
    }
}
