// Stand-in of the back-office server the IxsaZa app syncs with (the real server can't be had):
// `dotnet run --project stubs/WebApi [--urls http://127.0.0.1:PORT] [--seed path/to/seed.json]`.
namespace WebApi
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            BackOffice.Create(args).Run();
        }
    }
}
