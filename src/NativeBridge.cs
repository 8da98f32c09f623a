/*
 * Platform bridge without native support: init does nothing and share only logs a message.
 */
using UnityEngine;

public class NativeBridge : object
{
    public static void init()
    {
    }

    public static void share(string c_message, string c_url, string c_file, string c_image)
    {
        Debug.Log("sharing not supported");
    }
}
