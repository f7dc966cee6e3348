using System;

namespace DbCapCommon
{
    public class CommandLine
    {
        /// <summary>
        /// returns true if help is needed
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        public static bool HelpNeeded(string[] args)
        {
            bool bhelp=false;
            for (int nidx = 0; nidx < args.Length; nidx++)
            {
                // Blank entries are skipped, including ones cleared by earlier calls.
                if (String.IsNullOrEmpty(args[nidx]))
                    continue;
                string strval=args[nidx].ToUpper();
                if (strval == "-HELP" || strval=="HELP" || strval=="-?" || strval=="?")
                {
                    bhelp=true;
                    // The help argument is blanked in the caller's array, so later switch parsing
                    // will not see it.
                    args[nidx]="";
                    break;
                }


            }
            return bhelp;
        }

        /// <summary>
        /// Pass in a switch name, if found returns the value of the switch.  if case sensitive false 
        /// /A:blah,/a:blah
        /// 
        /// if /a /a not found this will return back no result, if -a xyz -b -c will return xyz,
        /// -a (nothing, which is name at end) will return nothing.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="args"></param>
        /// <returns></returns>
        public static string GetSwitch(string name, string[] args, bool bcasesensitive)
        {
            string strval=null;
            string strtoff = "",strrhs="";
            string strname = "";
            int ncswitch = 0;
            int nswitch = 0;

            if (String.IsNullOrEmpty(name)) return null;

            if (!bcasesensitive)
                strname = name.ToUpper();
            else
                strname = name;

            for (int nidx = 0; nidx < args.Length; nidx++)
            {

                if (String.IsNullOrEmpty(args[nidx]))
                    continue;
                // A longer argument that starts with the name takes the rest as its value, for
                // example "-dbcpX" gives "X"; an exact match takes the next argument instead.
                ncswitch = name.Length;
                nswitch = args[nidx].Length;
                if (ncswitch < nswitch)
                {
                    strtoff = args[nidx].Substring(0, ncswitch);
                    strrhs = args[nidx].Substring(ncswitch);
                    if (!bcasesensitive)
                        strtoff = strtoff.ToUpper();
                    if (strname == strtoff)
                    {
                        strval = strrhs;
                        // Consumed arguments are blanked in the caller's array so they are not
                        // matched again.
                        args[nidx] = "";
                        break;
                    }
                }
                if (ncswitch == nswitch)
                {
                    //find the next one first
                    strtoff = args[nidx];
                    if (!bcasesensitive)
                        strtoff = strtoff.ToUpper();
                    if (strname == strtoff)
                    {
                        // A bare switch as the last argument returns null.
                        if (nidx < (args.Length - 1))
                        {
                            strval = args[nidx + 1];
                            args[nidx] = "";
                            args[nidx + 1] = "";
                            break;
                        }
                    }
                }
            }
            return strval;
        }
    }
}
