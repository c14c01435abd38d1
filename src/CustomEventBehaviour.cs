/// <summary>
/// Base for behaviours spawned by custom song events. Init stores the time manager, audio peer,
/// both discs and the main canvas. It also looks up each disc's NoteClicker and NoteSpawner, so a
/// disc without one of these leaves that property null. Subclasses read everything through
/// protected properties that only this class can set, so they stay null until Init runs. Init is
/// virtual so subclasses can extend it.
/// </summary>
public abstract class CustomEventBehaviour : UnityEngine.MonoBehaviour
{
    protected TimeManager timeManager { get; private set; }
    protected AudioPeer audioPeer { get; private set; }
    protected DiscController leftDisc { get; private set; }
    protected DiscController rightDisc { get; private set; }
    protected UnityTemplateProjects.NoteClicker leftClicker { get; private set; }
    protected UnityTemplateProjects.NoteClicker rightClicker { get; private set; }
    protected NoteSpawner leftSpawner { get; private set; }
    protected NoteSpawner rightSpawner { get; private set; }
    protected UnityEngine.Canvas mainCanvas { get; private set; }

    public virtual void Init(TimeManager _timeManager, AudioPeer _audioPeer, DiscController _leftDisc, DiscController _rightDisc, UnityEngine.Canvas _mainCanvas)
    {
        timeManager = _timeManager;
        audioPeer = _audioPeer;
        leftDisc = _leftDisc;
        rightDisc = _rightDisc;
        mainCanvas = _mainCanvas;

        leftClicker = _leftDisc.GetComponent<UnityTemplateProjects.NoteClicker>();
        rightClicker = _rightDisc.GetComponent<UnityTemplateProjects.NoteClicker>();

        leftSpawner = _leftDisc.GetComponent<NoteSpawner>();
        rightSpawner = _rightDisc.GetComponent<NoteSpawner>();
    }
}
