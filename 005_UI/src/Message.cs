/*
 * A single chat entry from the user or a model, stamped with its creation time; model replies can
 * also record how long they took.
 */
using System;

public class Message
{
    public string Content { get; set; }
    public bool IsUser { get; set; }
    public string ModelName { get; set; }
    public DateTime Timestamp { get; set; }
    public double ElapsedTime { get; set; }
    public bool IsError { get; set; }

    public Message(string content, bool isUser, string modelName = null, bool isError = false)
    {
        Content = content;
        IsUser = isUser;
        ModelName = modelName;
        Timestamp = DateTime.Now;
        IsError = isError;
        ElapsedTime = 0; // Initialize to 0
    }

    /// <summary>
    /// Only non-user messages get a time: seconds from startTime to now, so a start 2.5 s earlier
    /// gives 2.5.
    /// </summary>
    public void SetElapsedTime(DateTime startTime)
    {
        if (!IsUser)
        {
            ElapsedTime = (DateTime.Now - startTime).TotalSeconds;
        }
    }
}
