/*
 * Sends the same per-parameter page reads as its base class, but with header byte 0x06, and is
 * found under a different lookup name.
 */
using EvbeFen.Logging;

class PageReadCommandAlt : PageReadCommand
{
    protected override byte HeaderByte
    {
        get
        {
            return 0x06;
        }
    }

    public override string[] LookupNames
    {
        get
        {
            return new string[]
            {
                ParameterNames.NameFor516,
            };
        }
    }

    public PageReadCommandAlt(Session session)
        : base(session)
    {
    }
}
