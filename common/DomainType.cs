namespace common
{
    /// <summary>
    /// Data type of a field in the description files; Field.Sql2FileType maps the SQL types onto it.
    /// String comes first, so a field of an unlisted SQL type keeps String.
    /// </summary>
    public enum DomainType
    {
        String,
        Int,
        Decimal,
        Date,
        Time,
        Stamp,
        Money
    }
}
