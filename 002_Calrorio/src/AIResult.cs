namespace Calrorio
{
    /// <summary>
    /// What the AI context bridge hands back to the page: the data, or a message in its place.
    /// </summary>
    public class AIResult<T>
    {
        public bool Success { get; set; }
        public T Data { get; set; }
        public string Message { get; set; }

        public AIResult(string message)
        {
            Success = false;
            Message = message;
        }
    }
}
