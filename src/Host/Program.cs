namespace Backend
{
    public static class Program
    {
        /// <summary>
        /// Reads JSON lines from standard input until it ends and writes one JSON answer line each.
        /// </summary>
        public static async Task Main()
        {
            using var host = AppHost.Build();
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                if (string.IsNullOrWhiteSpace(line)) continue;
                Console.WriteLine(await host.HandleLineAsync(line));
            }
        }
    }
}
