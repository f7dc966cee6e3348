/*
 * Constructing ConfigSSLPort runs the whole session; ReadKey then keeps the console open.
 */
using System;
namespace SSLConfig
{
    class Program
    {
        static void Main(string[] args)
        {
            ConfigSSLPort obj = new ConfigSSLPort();
            Console.ReadKey();
        }
    }
}
