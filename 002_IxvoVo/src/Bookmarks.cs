/*
 * Keeps ten camera poses (position, up, forward and field of view) and reloads them from a text
 * file when the component starts. Each frame, Update looks for a keypad digit released in that
 * frame. With Control held, the current transform and Camera field of view go into that slot and
 * the whole table is rewritten to the file. Otherwise the camera jumps to the slot. A slot whose
 * fov is 0 counts as empty.
 */
using System;
using System.Globalization;
using System.IO;
using UnityEngine;

public class Bookmarks : MonoBehaviour
{
    /// <summary>
    /// One slot per keypad digit 0–9; the first field of each file line is the slot index.
    /// </summary>
    Bookmark[] bookmarks = new Bookmark[10];

    /// <summary>
    /// Relative path, so it is resolved against the process working directory.
    /// </summary>
    private string bookmarksFile = "CameraBookmarks.txt";
    // Use this for initialization
    void Start ()
    {
        Debug.Log(this.gameObject.name + " started. 1 of 2");
        // readFile assigns fields into existing entries, so every slot needs an object first; a
        // fresh Bookmark has fov 0 and so counts as empty.
        for (int i = 0; i < bookmarks.Length; i++)
        {
            bookmarks[i] = new Bookmark();
        }
        readFile(bookmarksFile);

        Debug.Log(this.gameObject.name + " started. 2 of 2");
    }

    public class Bookmark
    {
        public Vector3 pos, up, forward;
        public float fov;
    }

    public void readFile(string filename)
    {
        if (File.Exists(filename))
        {
            StreamReader file = File.OpenText(filename);
            string line = "";
            // The loop stops once ReadLine returns null at end of file; lines starting with '#'
            // are skipped.
            while (line != null)//read rest of file
            {
                line = file.ReadLine();
                if (line != null && !line.StartsWith("#"))
                {
                    string[] whole = line.Split(',');//split on commas
                    // Example: "3,1,2,3,0,1,0,0,0,1,60" gives slot 3, position (1,2,3), up
                    // (0,1,0), forward (0,0,1) and fov 60; lines with any other field count are
                    // ignored.
                    if (whole.Length == 11)
                    {
                        int i = 0;

                        int whichBookmark = int.Parse(whole[i++]);

                        // Parsing uses the invariant culture, matching how saveBookmark writes the
                        // numbers.
                        float f1 = float.Parse(whole[i++], CultureInfo.InvariantCulture);
                        float f2 = float.Parse(whole[i++], CultureInfo.InvariantCulture);
                        float f3 = float.Parse(whole[i++], CultureInfo.InvariantCulture);
                        bookmarks[whichBookmark].pos = new UnityEngine.Vector3(f1, f2, f3);

                        f1 = float.Parse(whole[i++], CultureInfo.InvariantCulture);
                        f2 = float.Parse(whole[i++], CultureInfo.InvariantCulture);
                        float f4 = float.Parse(whole[i++], CultureInfo.InvariantCulture);
                        bookmarks[whichBookmark].up = new UnityEngine.Vector3(f1, f2, f4);

                        f1 = float.Parse(whole[i++], CultureInfo.InvariantCulture);
                        f2 = float.Parse(whole[i++], CultureInfo.InvariantCulture);
                        f3 = float.Parse(whole[i++], CultureInfo.InvariantCulture);
                        bookmarks[whichBookmark].forward = new UnityEngine.Vector3(f1, f2, f3);

                        float fov = float.Parse(whole[i++], CultureInfo.InvariantCulture);
                        bookmarks[whichBookmark].fov = fov;
                    }
                }
            }
            file.Dispose();
        }
    }
    int numericKey = -1;
    // Update is called once per frame
    void Update ()
    {
        // This is reset every frame so only a key released this frame acts; if several keypad keys
        // come up together, the lowest digit wins.
        numericKey = -1;
        if (Input.GetKeyUp(KeyCode.Keypad0))
        {
            numericKey = 0;
        }
        else if (Input.GetKeyUp(KeyCode.Keypad1))
        {
            numericKey = 1;
        }
        else if (Input.GetKeyUp(KeyCode.Keypad2))
        {
            numericKey = 2;
        }
        else if (Input.GetKeyUp(KeyCode.Keypad3))
        {
            numericKey = 3;
        }
        else if (Input.GetKeyUp(KeyCode.Keypad4))
        {
            numericKey = 4;
        }
        else if (Input.GetKeyUp(KeyCode.Keypad5))
        {
            numericKey = 5;
        }
        else if (Input.GetKeyUp(KeyCode.Keypad6))
        {
            numericKey = 6;
        }
        else if (Input.GetKeyUp(KeyCode.Keypad7))
        {
            numericKey = 7;
        }
        else if (Input.GetKeyUp(KeyCode.Keypad8))
        {
            numericKey = 8;
        }
        else if (Input.GetKeyUp(KeyCode.Keypad9))
        {
            numericKey = 9;
        }

        if (numericKey != -1)
        {
            //if control is down then save the bookmark otherwise go to it
            if (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl))
            {
                saveBookmark(numericKey);
            }
            else
            {
                goToBookmark(numericKey);
            }
        }
    }

    public void saveBookmark(int whichBookmark)
    {
        Vector3 pos = transform.position;
        Vector3 up = transform.up;
        Vector3 forward = transform.forward;
        float fov = GetComponent<Camera>().fieldOfView;
        bookmarks[whichBookmark].pos = pos;
        bookmarks[whichBookmark].up = up;
        bookmarks[whichBookmark].forward = forward;
        bookmarks[whichBookmark].fov = fov;

        //create or clear the file
        StreamWriter file = File.CreateText(bookmarksFile);

        for (int i = 0; i < bookmarks.Length; i++)
        {
            Bookmark b = bookmarks[i];

            string content = i + ",";
            content += string.Format(CultureInfo.InvariantCulture, "{0},{1},{2},", b.pos.x, b.pos.y, b.pos.z);
            content += string.Format(CultureInfo.InvariantCulture, "{0},{1},{2},", b.up.x, b.up.y, b.up.z);
            content += string.Format(CultureInfo.InvariantCulture, "{0},{1},{2},", b.forward.x, b.forward.y, b.forward.z);
            content += b.fov.ToString(CultureInfo.InvariantCulture);
            file.WriteLine(content);
        }
        //clean up
        file.Dispose();
    }

    public void goToBookmark(int whichBookmark)
    {
        // A slot never saved or loaded has fov 0, so choosing it leaves the camera where it is.
        if (bookmarks[whichBookmark].fov != 0)
        {
            transform.position = bookmarks[whichBookmark].pos;
            transform.up = bookmarks[whichBookmark].up;
            transform.forward = bookmarks[whichBookmark].forward;
            GetComponent<Camera>().fieldOfView = bookmarks[whichBookmark].fov;
        }
    }
}
