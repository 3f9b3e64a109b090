namespace ZalleLor.Global
{
    // The address of a processor on the system's network: its XP number
    public enum MGAddress
    {
    }
}
