/*
 * Abstract base, passed across remoting boundaries by proxy, exposing an integer extract type.
 */
using System;

namespace DbCapRemote
{
    public abstract class TemplateDef : MarshalByRefObject
    {
        public abstract int ExtractType { get; set; }
	}
}
