// dotnet run --project example [--demo] [--no-ar] [--no-server] [--data DIR] [--platform editor|android]
// then one command a line on stdin (see README).
using System;
using System.Text;

public static class Program
{
    public static int Main(string[] args)
    {
        Console.OutputEncoding = Encoding.UTF8;
        AppOptions options;
        try { options = AppOptions.Parse(args); }
        catch (Exception e) { Console.Error.WriteLine(e.Message); return 2; }
        using (App app = new App(Console.Out))
        {
            app.Start(options);
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                if (!app.Exec(line)) break;
            }
        }
        return 0;
    }
}
