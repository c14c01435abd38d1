/*
 * Base for song events that live as ScriptableObjects and are saved to and loaded from JSON with
 * their concrete type recorded. The five-argument Init stores the shared scene objects and pulls
 * the clickers and spawners off the two discs, so subclasses can use them in Start, SpawnPrefabs
 * and the per-frame hooks they implement. FromJson builds the concrete type named in the data and
 * fills it using the song's converters. The parameterless Init starts asynchronous asset loads for
 * fields marked with AddressablesLoadAttribute and assigns each field when its load finishes.
 */
using System;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityTemplateProjects;

[DefaultExecutionOrder(-99)]
public abstract class CustomSongEvent : ScriptableObject
{
    protected TimeManager timeManager { get; private set; }
    protected AudioPeer audioPeer { get; private set; }
    protected DiscController leftDisc { get; private set; }
    protected DiscController rightDisc { get; private set; }
    protected NoteClicker leftClicker { get; private set; }
    protected NoteClicker rightClicker { get; private set; }
    protected NoteSpawner leftSpawner { get; private set; }
    protected NoteSpawner rightSpawner { get; private set; }
    protected Canvas mainCanvas { get; private set; }
    
    /// <summary>
    /// The clicker and spawner references come from components on the disc objects, so they are
    /// null when a disc lacks a NoteClicker or a NoteSpawner.
    /// </summary>
    public virtual void Init(TimeManager _timeManager, AudioPeer _audioPeer, DiscController _leftDisc, DiscController _rightDisc, Canvas _mainCanvas)
    {
        timeManager = _timeManager;
        audioPeer = _audioPeer;
        leftDisc = _leftDisc;
        rightDisc = _rightDisc;
        mainCanvas = _mainCanvas;
        leftClicker = _leftDisc.GetComponent<NoteClicker>();
        rightClicker = _rightDisc.GetComponent<NoteClicker>();
        leftSpawner = _leftDisc.GetComponent<NoteSpawner>();
        rightSpawner = _rightDisc.GetComponent<NoteSpawner>();
    }
    public abstract void Start();
    public abstract void SpawnPrefabs(CustomEventHandler eventHandler);
    public abstract void EventUpdate(float deltaTime);
    /// <summary>
    /// Optional late-frame hook; it is empty by default, so subclasses override it only when they
    /// need it.
    /// </summary>
    public virtual void EventLateUpdate(float deltaTime) { }

    /// <summary>
    /// Starts from the song settings so notes, colors, vectors and particle systems keep their
    /// string forms. Auto type names then write the concrete event type as $type, and
    /// GameTypesBinder resolves any type names read back.
    /// </summary>
    protected virtual JsonSerializerSettings SerializerSettings()
    {
        JsonSerializerSettings serializerSettings = Song.SongSerializerSettings();
        serializerSettings.TypeNameHandling = TypeNameHandling.Auto;
        serializerSettings.SerializationBinder = new GameTypesBinder();
        return serializerSettings;
    }

    // Event data comes from shared map files: the type names in it resolve only to the game's own types.
    private class GameTypesBinder : DefaultSerializationBinder
    {
        /// <summary>
        /// Accepts a type only when the assembly name matches this assembly's simple name and the
        /// type exists in it; any other name throws rather than returning null.
        /// </summary>
        public override Type BindToType(string assemblyName, string typeName)
        {
            Assembly game = typeof(CustomSongEvent).Assembly;
            Type type = assemblyName == game.GetName().Name ? game.GetType(typeName) : null;
            return type ?? throw new JsonSerializationException($"Type '{typeName}, {assemblyName}' is not a game type.");
        }
    }

    public string ToJson()
    {
        // Passing the base type as the declared type makes Auto handling write $type at the root,
        // which FromJson later reads.
        return JsonConvert.SerializeObject(this, typeof(CustomSongEvent), Formatting.None, SerializerSettings());
    }

    /// <summary>
    /// Returns null when $type is missing, names no loadable type, names an abstract type, or names
    /// a type not derived from CustomSongEvent; malformed JSON throws from JObject.Parse.
    /// </summary>
    public static CustomSongEvent FromJson(string json)
    {
        JObject jsonObject = JObject.Parse(json);
        string typeName = jsonObject["$type"]?.ToString();

        if (typeName == null)
            return null;
        // The name is checked before any instance is made, so only concrete CustomSongEvent
        // subclasses are ever created.
        Type eventType = Type.GetType(typeName);
        if (eventType == null || eventType.IsAbstract || !typeof(CustomSongEvent).IsAssignableFrom(eventType))
            return null;
        // ScriptableObjects are created through CreateInstance, and PopulateObject then fills this
        // existing instance in place instead of letting the serializer construct one.
        CustomSongEvent customEvent = (CustomSongEvent)ScriptableObject.CreateInstance(eventType);
        JsonSerializerSettings serializerSettings = customEvent.SerializerSettings();
        JsonConvert.PopulateObject(json, customEvent, serializerSettings);//Deserialize json and populate sample object

        return customEvent;
    }

    /// <summary>
    /// Unlike the five-argument Init, this overload only starts loading; the marked fields are set
    /// later, as each load completes, and not before this returns.
    /// </summary>
    public void Init()
    {
        PopulateTemplateFields();
    }
    private void PopulateTemplateFields()
    {
        // Non-public instance fields are included, so the attribute also works on private fields
        // of the concrete type.
        var fields = GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
        
        foreach (var field in fields)
        {
            AddressablesLoadAttribute attribute = field.GetCustomAttribute<AddressablesLoadAttribute>(true);
            if(attribute == null)
                continue;
            // Each marked field starts its own load from the attribute's address, and the callback
            // closes over that field and attribute.
            AsyncOperationHandle<object> asyncOperationHandle = Addressables.LoadAssetAsync<object>(attribute.adress);
            asyncOperationHandle.Completed += (handle) =>
            {
                object result = handle.Result;

                GameObject go = result as GameObject;
                
                // The attribute's type decides what is stored: the loaded GameObject itself, a
                // component taken from it, or the raw asset for any other type.
                if (attribute.type == typeof(GameObject))
                {
                    field.SetValue(this, go);
                    return;
                }
                
                if (attribute.type.IsSubclassOf(typeof(Component)))
                {
                    // When the attribute asks for a component but the asset is not a GameObject,
                    // the field is left unchanged.
                    if (go == null)
                    {
                        return;
                    }
                    Component component = go.GetComponent(attribute.type);
                    field.SetValue(this, component);
                    return;
                }
                
                field.SetValue(this, result);
            };
        }
    }
}
