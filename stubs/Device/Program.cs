// The stand-in phone: starts the app's launcher activity and answers the commands typed on stdin, one a line.
using System;

namespace GalviRen.Device
{
    static class Program
    {
        static void Main()
        {
            using (var phone = Phone.Start())
            {
                string line;
                while ((line = Console.ReadLine()) != null)
                {
                    Console.WriteLine(phone.Command(line));
                    if (line.Trim() == "quit")
                        break;
                }
            }
        }
    }
}
