/*
 * Runs an interactive console session that adds or removes SSL certificate bindings for one IP
 * address and a list of ports by sending netsh http commands to a cmd.exe child process. The
 * constructor drives the flow: it reads the action, the IP and the ports, and for action 1 also
 * the thumbprint before adding bindings, while action 2 goes straight to deletion. The prompt
 * methods store their input in instance fields, which the command-building methods read
 * afterwards, so they must run in that order.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Net;
using System.Diagnostics;

namespace SSLConfig
{
    /// <summary>
    /// Steps of the session in the order the constructor calls them; the action comes first because
    /// getPort and the constructor branch on it.
    /// </summary>
    interface iConfigSSLPort
    {

        int actionPerfrom();

        void getIPAddress();

        void getThumbPrint();

        void getPort();

        void configurePort();

        void deletePort();
    }
        public class ConfigSSLPort : iConfigSSLPort
    {

        //Validating IP Pattern.
        string ipPattern = @"^([1-9]|[1-9][0-9]|1[0-9][0-9]|2[0-4][0-9]|25[0-5])(\.([0-9]|[1-9][0-9]|1[0-9][0-9]|2[0-4][0-9]|25[0-5])){3}$";

        // Specify the pattern we are looking for in a
        // certificate thumbprint/hash. Generally only
        // alphanumeric characters, 0-9, a-f or A-F, are allowed.
        string pattern = @"[0-9a-fA-F]{40}";

        //Validating Port Pattern.
        string portPattern = @"^[0-9]+$";
        /// <summary>
        /// Filled only by the TryParse calls in the validate methods; the netsh commands use the
        /// raw getIp text.
        /// </summary>
        IPAddress ipAddress;
        string getIp;
        string thumbPrint;
        string portNumber;
        int portCount;
        /// <summary>
        /// 1 means add bindings and 2 means delete them; set by actionPerfrom and read by getPort
        /// and the constructor.
        /// </summary>
        int action;
        string appID = "{00000000-0000-0000-0000-000000000000}";
        bool validateIPAddres;

        List<int> portNumberList = new List<int>();


        /// <summary>
        /// actionPerfrom must run before getPort, which picks its prompt from action; the
        /// thumbprint is asked only when configuring, since delete commands need just ip:port.
        /// </summary>
        public ConfigSSLPort()
        {
            try
            {
                actionPerfrom();

                getIPAddress();

                getPort();

                if (action == 1)
                {
                    getThumbPrint();

                    configurePort();
                }
                else if (action == 2)
                {
                    deletePort();
                }
            }
            catch(Exception e)
            {
                // FormatException or OverflowException from Convert.ToInt32 on non-numeric or
                // too-large input ends up here, before any netsh command is sent.
                Console.WriteLine("Getting an unknon error. Please contact to administrator.");
            }
        }

        /// <summary>
        /// Bad input decrements i and breaks the inner loop, and the outer i++ puts i back to 1, so
        /// the pass repeats: entering "3" prints the error and reads again without repeating the
        /// menu.
        /// </summary>
        public int actionPerfrom()
        {
            Console.WriteLine("For configuring Port with SSL certificate Enter 1.");
            Console.WriteLine("For delete Port wtih SSL certificate Enter 2.");

            int i = 1;

            for (; i <= 1; i++)
            {
                for (int j = 1; j <= 1; j++)
                {
                    string getValue = Console.ReadLine();
                    if (getValue == null || getValue == "")
                    {
                        Console.WriteLine("Enter value can't be blank.");
                        i--;
                        break;
                    }
                    // Non-numeric text such as "abc" throws here instead of being asked again.
                    action = Convert.ToInt32(getValue); 
                    if(action < 1 || action > 2)
                    {
                        Console.WriteLine("Enter value should be 1 or 2.");
                        i--;
                        break;
                    }

                }      
            }
            return action;
        }

        public void getIPAddress()
        {
            for (int i = 1; i <= 1; i++)
            {

                Console.WriteLine("Enter IP Address.");
                getIp = Console.ReadLine();

                var matchIP = Regex.Match(getIp, ipPattern);

                for (int j = 1; j <= 1; j++)
                {
                    if (!matchIP.Success)
                    {
                        Console.WriteLine("This is not a valid IP address.");
                        i--;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// The thumbprint pattern is not anchored, so any input containing 40 consecutive hex
        /// characters passes, while a thumbprint typed with spaces does not.
        /// </summary>
        public void  getThumbPrint()
        {

            for (int l = 1; l <= 1; l++)
            {
                Console.WriteLine("Enter Certificate Thumbprint.");
                thumbPrint = Console.ReadLine();

                var match = Regex.Match(thumbPrint, pattern);

                for (int m = 1; m <= 1; m++)
                {
                    if (!match.Success)
                    {
                        Console.WriteLine("This is not a valid Certificate Thumbprint.");
                        l--;
                        break;
                    }
                }

            }
         }


        public void getPort()
        {
            if (action == 1)
            {
                Console.WriteLine("How many ports want to configure?");
            }
            else if (action == 2)
            {
                Console.WriteLine("How many ports want to delete?");
            }



                // Zero or a negative count skips the loop and leaves portNumberList empty, so no
                // binding commands are written later.
                portCount = Convert.ToInt32(Console.ReadLine());


            // i counts accepted ports, and each rejection decrements it so the same number is
            // asked again: with a count of 2, entering 5000, 80 and 5001 rejects 80 and asks for
            // port 2 again.
            for (int i = 1; i <= portCount; i++)
            {


                Console.WriteLine("Please Enter Port Number {0}", i);
                portNumber = Console.ReadLine();

                    bool invalidPort = false;
                    for (int j = 1; j <= 1; j++)
                    {
                        if (portNumber == null || portNumber == "")
                        {
                            Console.WriteLine("The port number should not be blank.");
                            --i;
                            invalidPort = true;
                            break;
                        }
                        // The digit-only regex is checked first, so Convert.ToInt32 never sees
                        // letters; a digit string beyond int range still throws OverflowException.
                        if (!Regex.IsMatch(portNumber, portPattern) || Convert.ToInt32(portNumber) < 1024 || Convert.ToInt32(portNumber) > 65535)
                        {
                            Console.WriteLine("Enter Port Number between 1024 to 65535.");
                            --i;
                            invalidPort = true;
                            break;
                        }
                    }

                    if (invalidPort)
                    {
                        continue;
                    }

                    // The first accepted port is added here, and the i > 1 guard below keeps it
                    // from being compared with itself.
                    if (portNumberList.Count == 0)
                    {
                        portNumberList.Add(Convert.ToInt32(portNumber));
                    }

                    // A repeated port, such as 5000 entered twice, prints a message and is asked
                    // again.
                    if (portNumberList.Count > 0 && i > 1)
                    {
                        Boolean flagExecute = false;

                        foreach (int n in portNumberList)
                        {
                            if (n == Convert.ToInt32(portNumber))
                            {
                                Console.WriteLine("{0} port number is already enter.", n);
                                --i;

                                flagExecute = true;
                                break;
                            }
                        }
                        if (!flagExecute)
                        {
                            portNumberList.Add(Convert.ToInt32(portNumber));
                        }

                    }


            }
        }

        /// <summary>
        /// One command per port is written to the shell's redirected input; after the shell exits,
        /// its collected output, including the netsh results, is printed.
        /// </summary>
        public void configurePort()
        {
            Process process = new Process();
            process.StartInfo.FileName = "cmd.exe";
            process.StartInfo.Arguments = "netsh http show sslcert";
            process.StartInfo.Verb = "runas";
            process.StartInfo.RedirectStandardInput = true;

            process.StartInfo.RedirectStandardOutput = true;
            process.StartInfo.CreateNoWindow = false;
            process.StartInfo.UseShellExecute = false;
            process.Start();

            // Only the matched 40-hex run is sent as certhash, so any text around it is dropped.
            string certHash = Regex.Match(thumbPrint, pattern).Value;

            foreach (int i in portNumberList)
            {
                string execcommand = "netsh http add sslcert ipport=" + getIp + ":" + i + " certhash=" + certHash + " appid=" + appID;
                process.StandardInput.WriteLine(execcommand);
            }

            process.StandardInput.Flush();
            // cmd.exe keeps reading commands until its input is closed, so WaitForExit depends on
            // this.
            process.StandardInput.Close();
            process.WaitForExit();
            Console.WriteLine(process.StandardOutput.ReadToEnd());
        }

        /// <summary>
        /// Same child-process sequence as configurePort, but each command removes an ip:port
        /// binding and needs no thumbprint or appid.
        /// </summary>
        public void deletePort()
        {
            Process process = new Process();
            process.StartInfo.FileName = "cmd.exe";
            process.StartInfo.Arguments = "netsh http show sslcert";
            process.StartInfo.Verb = "runas";
            process.StartInfo.RedirectStandardInput = true;

            process.StartInfo.RedirectStandardOutput = true;
            process.StartInfo.CreateNoWindow = false;
            process.StartInfo.UseShellExecute = false;
            process.Start();

            foreach (int i in portNumberList) {
                string execcommand = "Netsh http delete sslcert ipport=" + getIp + ":" + i ;
                process.StandardInput.WriteLine(execcommand);
            }


            process.StandardInput.Flush();
            process.StandardInput.Close();
            process.WaitForExit();
            Console.WriteLine(process.StandardOutput.ReadToEnd());
        }

        public bool validateIPAddress()
        {
            
                var result = IPAddress.TryParse(getIp, out ipAddress);
                if (!result)
                {
                    Console.WriteLine("This is not a valid IP address.");
                    return false;
                }
            return true;
        }

        public bool validateThumbPrint()
        {
            
                var match = Regex.Match(thumbPrint, pattern);
                if (!match.Success)
                {
                    Console.WriteLine("This is not a valid Certificate Thumbprint.");
                    return false;
                }
            return true;
        }

        /// <summary>
        /// Prints a message for every failing check instead of stopping at the first, and returns
        /// true only when all pass.
        /// </summary>
        public bool validatePArameters()
        {
            var result = IPAddress.TryParse(getIp, out ipAddress);
            var matchThumbPrint = Regex.Match(thumbPrint, pattern);
            Boolean flagExecute = true;
            
                if (!result)
                {
                    Console.WriteLine("This is not a valid IP address.");
                    flagExecute = false;
                }

                if (!matchThumbPrint.Success)
                {
                    Console.WriteLine("This is not a valid Certificate Thumbprint.");
                    flagExecute = false;
                }

                foreach(int i in portNumberList)
                {
                    if (i < 1024 || i  > 65535)
                    {
                        Console.WriteLine("Enter Port Number between 1024 to 65535.");
                        flagExecute = false;
                    }
                }
            return flagExecute;
        }
    }
}
