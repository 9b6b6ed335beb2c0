// Stand-in for the NativeShare plug-in: Share prints what the phone's share sheet would get.
using System.Collections.Generic;
using UnityEngine;

public class NativeShare
{
    string subject, text;
    List<string> files = new List<string>();

    public NativeShare SetSubject(string _subject) { subject = _subject; return this; }
    public NativeShare SetText(string _text) { text = _text; return this; }
    public NativeShare AddFile(string _path) { files.Add(_path); return this; }

    public void Share() => Debug.Log("[share] " + subject + ": " + text + (files.Count > 0 ? " [" + string.Join(", ", files) + "]" : ""));
}
