using System;
using UnityEngine;

/// <summary>
/// Writes the program's error and progress messages to the log. Callable from any thread.
/// </summary>
public static class ErrorInformer
{
    public static void AddErrorMessage(string message)
    {
        Write(message);
    }

    public static void AddMessageWithTrace(string message, string trace)
    {
        if (string.IsNullOrEmpty(trace))
        {
            Write(message);
        }
        else
        {
            Write(message + "\n" + trace);
        }
    }

    public static void AddException(Exception exception)
    {
        Write(exception?.ToString());
    }

    private static void Write(string text)
    {
        Debug.Log(text);
    }
}
