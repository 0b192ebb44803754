/*
 * Sets the target frame rate, measures an averaged FPS, and draws an on-screen log overlay.
 * UpdateFPS averages the per-frame rate over a real-time interval, then publishes it through the
 * static FPS with a threshold colour. HandleLog, registered in Awake, keeps a bounded list of
 * entries whose display text is built when each is added. OnGUI draws the FPS label when showFPS
 * is set, then each entry its type filter allows.
 */
using System.Collections.Generic;
using UnityEngine;

public class App : MonoSingleton<App>
{
	public bool showFPS;
    public static float FPS
    {
        get;
        private set;
    }

	public int targetFrameRate = 60;

	public float fpsUpdateInterval = 0.5f;
    float m_accum = 0f; // FPS accumulated over the interval
    int m_frames = 0; // Frames drawn over the interval
    /// <summary>
    /// Starts at 0, so the first frame closes an interval and the first reading covers a single
    /// frame.
    /// </summary>
    float m_timeLeft; // Left time for current interval

    GUIStyle m_fpsLabelStyle;
    string m_fpsFormat = string.Empty;

    Color m_color = Color.green;

    public int maxLogs = 20;
    public int stackTraceLines = 3;

    public bool logErrors = true;
    public Color errorColor = Color.red;

    public bool logWarnings = true;
    public Color warningColor = Color.yellow;

    public bool logLogs = true;
    public Color logColor = Color.white;

    /// <summary>
    /// guiString is built in the constructor from the type and message; for exceptions it also
    /// appends up to stackTraceLines lines of the trace. App.Inst must exist when an entry is
    /// created.
    /// </summary>
    struct LogEntry
    {
        public readonly string logString;
        public readonly string stackTrace;
        public readonly LogType type;
        public readonly string guiString;

        public LogEntry(string logString, string stackTrace, LogType type)
        {
            this.logString = logString;
            this.stackTrace = stackTrace;
            this.type = type;

            this.guiString = type + ": " + logString;

            if (type == LogType.Exception && App.Inst.stackTraceLines > 0)
            {
                var fullTraceLines = stackTrace.Split(new char[]{'\n'});

                for (int i = 0; i < App.Inst.stackTraceLines && i < fullTraceLines.Length; i++)
                {
                    guiString += "\n" + fullTraceLines[i];
                }
            }
        }
    }

    List<LogEntry> m_log = new List<LogEntry>();

    void Awake()
    {
        Application.targetFrameRate = targetFrameRate;

        // FPS reads 60 until UpdateFPS publishes its first average.
        App.FPS = 60;

        Application.RegisterLogCallback(HandleLog);
    }

    static Vector2 OldRes, NewRes;


    public static void SetNewRes()
	{
		Screen.SetResolution ((int)NewRes.x, (int)NewRes.y, true, 60);
	}

	public static void SetOldRes()
	{
		Screen.SetResolution ((int)OldRes.x, (int)OldRes.y, true,60);
	}

    static bool resolutionLowered = false;

    // Update is called once per frame
    void Update()
    {
        UpdateFPS();
    }

    void UpdateFPS()
    {
        // The interval runs on real time, so it also ends while the game is paused.
        m_timeLeft -= Time.unscaledDeltaTime;
        // timeScale/deltaTime equals the frame's real rate, 1/unscaledDeltaTime. When deltaTime is
        // 0, as at timeScale 0, nothing is added but the frame is still counted.
        m_accum += Time.deltaTime > 0 ? Time.timeScale / Time.deltaTime : 0;
        ++m_frames;

        // Interval ended - update GUI text and start new interval
        if (m_timeLeft <= 0.0)
        {
            // display two fractional digits (f2 format)
            float fpsThisFrame = m_accum / m_frames;

            // The average is accum/frames; for example, 30 frames summing to 1650 give 55.00 FPS.
            // Text and colour are rebuilt only when this average differs from the last one
            // published.
            if (App.FPS != fpsThisFrame)
            {
                m_fpsFormat = string.Format("{0:F2} FPS", fpsThisFrame);

                // Below 10 FPS is red, 10 up to 30 is yellow, and 30 or more is green.
                if (fpsThisFrame < 10)
                {
                    m_color = Color.red;
                }
                else
                {
                    if (fpsThisFrame < 30)
                    {
                        m_color = Color.yellow;
                    }
                    else
                    {
                        m_color = Color.green;
                    }
                }

                App.FPS = fpsThisFrame;
            }

            m_timeLeft = fpsUpdateInterval;
            m_accum = 0.0f;
            m_frames = 0;
        }
    }

    void HandleLog(string logString, string stackTrace, LogType type)
    {
        // Messages logged outside play mode are dropped.
        if (!Application.isPlaying)
            return;

        // The oldest entry is removed before the add, only when Count is already above maxLogs, so
        // the list levels off at maxLogs + 1 entries: 21 when maxLogs is 20.
        if (m_log.Count > maxLogs)
        {
            m_log.RemoveAt(0);
        }

        m_log.Add(new LogEntry(logString, stackTrace, type));
    }

    void OnGUI()
    {
        if (showFPS)
        {
            // Created lazily because GUI.skin can only be read inside OnGUI.
            if (m_fpsLabelStyle == null)
            {
                m_fpsLabelStyle = new GUIStyle(GUI.skin.label);
                m_fpsLabelStyle.fontSize = 20;
            }
            
            // GUI.color stays in effect for every later label, so each log case sets its own
            // colour before drawing.
            GUI.color = m_color;

            //display the fps
            GUILayout.Label(m_fpsFormat, m_fpsLabelStyle, GUILayout.MaxWidth(float.MaxValue));
        }

        if (m_log.Count == 0)
        {
            return;
        }

        foreach (LogEntry logEntry in m_log)
        {
            switch (logEntry.type)
            {
                // Errors, asserts and exceptions share the error filter and colour.
                case LogType.Error:
                case LogType.Assert:
                case LogType.Exception:
                    {
                        if (logErrors)
                        {
                            GUI.color = errorColor;
                            GUILayout.Label(logEntry.guiString, GUI.skin.label);
                        }
                        break;
                    }

                case LogType.Warning:
                    {
                        if (logWarnings)
                        {
                            GUI.color = warningColor;
                            GUILayout.Label(logEntry.guiString, GUI.skin.label);
                        }
                        break;
                    }

                default:
                    {
                        if (logLogs)
                        {
                            GUI.color = logColor;
                            GUILayout.Label(logEntry.guiString, GUI.skin.label);
                        }
                        break;
                    }
            }
        }
    }
}
