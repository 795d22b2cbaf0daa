/*
 * Parses a CSV table into message sequences keyed by the first column. Consecutive rows with the
 * same id form one sequence of entries, each with an image id and window text. The data lives in
 * one static instance that InitInstance replaces, and GetMessageEntry returns null for an unknown
 * id.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class WindowMessageMaster
{
    static WindowMessageMaster theInstance;

    Dictionary<string,WindowMessageSequence> messages;

    public WindowMessageMaster (){
        messages=new Dictionary<string, WindowMessageSequence> ();
    }

    public static string AssetBundlePath {
        get{ return "assets/exportitemroot/tables/image_window.txt.mobile"; }
    }

    public class WindowMessageEntry
    {
        public string MessageId;
        public string WindowText;
        public string ImageId;

    }

    public class WindowMessageSequence
    {
        public string MessageId;
        public List<WindowMessageEntry> Entries;

        public WindowMessageSequence (){
            Entries = new List<WindowMessageEntry> ();
        }
    }

    /// <summary>
    /// Gets the message entry.
    /// </summary>
    /// <returns>The message entry.</returns>
    /// <param name="msgid">Msgid.</param>
    public static WindowMessageSequence GetMessageEntry(string msgid){
        if (!theInstance.messages.ContainsKey (msgid)) {
            return null;
        }
        return theInstance.messages [msgid];
    }

    public static void InitInstance (string str)
    {
        theInstance = new WindowMessageMaster ();


        var parse = CSVReader.ParseCSV (str);

        string lastName=null;
        WindowMessageSequence ms = null;

        foreach (var e in parse) {
            // Rows are grouped only while they are consecutive. An id that returns after a
            // different id starts a new sequence that replaces the earlier one; for example, rows
            // A, A, B, A leave A with only its last row.
            if (lastName != e [0]) {
                ms = new WindowMessageSequence ();
                ms.MessageId = e [0];
                theInstance.messages [e [0]] = ms;
                lastName = e [0];
            }

            WindowMessageEntry me = new WindowMessageEntry ();
            me.MessageId = e [0];
            // Column 1 holds the image id and column 2 the window text.
            me.ImageId = e [1];
            me.WindowText = e [2];
            ms.Entries.Add (me);
        }


    }
}
