using System.Collections.Generic;
using System.Linq;
using RTLTMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The tutor figure that speaks a line over the screen until the player taps it. Lines asked for
/// while one is showing wait their turn, so every tap callback is called; a line whose message is
/// already showing or waiting is not queued again.
/// </summary>
public class Mentor : MonoBehaviour
{
    public enum Figure { Smile, Suffering, Thinking, Wonder, TutorStart, TutorEnd }

    public delegate void OnTap(Figure figure, object data);

    [SerializeField] Image figureImage;
    [SerializeField] List<Sprite> figures;
    [SerializeField] RTLTextMeshPro messageText;

    class Line
    {
        public Figure figure;
        public string message;
        public object data;
        public OnTap onTap;
    }

    readonly Queue<Line> lines = new Queue<Line>();
    Line current;

    public static void Show(Figure figure, string message, object data = null, OnTap onTap = null)
    {
        var mentor = Resources.FindObjectsOfTypeAll<Mentor>()[0];
        if (mentor.current?.message == message || mentor.lines.Any(l => l.message == message)) return;
        mentor.lines.Enqueue(new Line { figure = figure, message = message, data = data, onTap = onTap });
        if (mentor.current == null)
            mentor.ShowNext();
    }

    void ShowNext()
    {
        if (lines.Count == 0)
        {
            current = null;
            gameObject.SetActive(false);
            return;
        }

        current = lines.Dequeue();
        figureImage.sprite = figures[(int)current.figure];
        messageText.text = current.message;
        gameObject.SetActive(true);
        Singleton<Sounds>.Instance.PlaySound(AudioClips.Swoosh);
    }

    /// <summary>
    /// The tap on the mentor (its full-screen button).
    /// </summary>
    public void Tap()
    {
        if (current == null) return;

        var line = current;
        ShowNext();
        line.onTap?.Invoke(line.figure, line.data);
    }
}
