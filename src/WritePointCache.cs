/*
 * Writes positions to an ASCII point cache file under the project's data folder, replacing any
 * earlier file. The header names six float properties, so each line carries x y z followed by a
 * fixed normal of 0 0 1.
 */
using System.Collections.Generic;
using UnityEngine;

public static class WritePointCache
{
    public static void ReturnSomeData()
    {
        Debug.Log("You Got Me");
    }

    public static void WritePointCacheToDisc(int elements, Vector3[] positions)
    {
        string filepath = Application.dataPath + "/testPoints.pcache";

        Debug.Log("Help Me");

        // The elements count written here must match the number of lines appended below, and
        // positions must hold at least that many entries.
        System.IO.File.WriteAllText(filepath, "pcache\nformat ascii 1.0\ncomment JS Export\nelements "
            + elements.ToString()
            + "\nproperty float position.x\nproperty float position.y\nproperty float position.z\nproperty float normal.x\nproperty float normal.y\nproperty float normal.z\nend_header\n");

        List<string> list = new List<string>();

        for (int i =0; i < elements; i ++)
        {
            // Invariant culture keeps a dot as the decimal separator whatever the machine's
            // locale.
            string pos = positions[i].x.ToString(System.Globalization.CultureInfo.InvariantCulture) + " " + positions[i].y.ToString(System.Globalization.CultureInfo.InvariantCulture) + " " + positions[i].z.ToString(System.Globalization.CultureInfo.InvariantCulture) +
                " " + 0.ToString(System.Globalization.CultureInfo.InvariantCulture) + " "  + 0.ToString(System.Globalization.CultureInfo.InvariantCulture) + " " + 1.ToString(System.Globalization.CultureInfo.InvariantCulture);
            
            Debug.Log(i.ToString() + " " + pos);
            list.Add(pos);
        }

        System.IO.File.AppendAllLines(filepath, list);
        Debug.Log("Written File");

    }
}
