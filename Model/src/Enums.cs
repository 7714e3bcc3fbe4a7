namespace Model
{
    /// <summary>
    /// Sort direction of a query; sent as a number.
    /// </summary>
    public enum SortOrder
    {
        Ascending,
        Descending
    }

    /// <summary>
    /// Which supplier items a balance query returns; sent as a number.
    /// </summary>
    public enum BalanceOption
    {
        All,
        WithBalance,
        WithoutBalance
    }

    /// <summary>
    /// Action carried by a hub message.
    /// </summary>
    public enum ActionType
    {
        login,
        Update
    }

    /// <summary>
    /// Result code of a server response envelope.
    /// </summary>
    public enum ResponseCode
    {
        Fail = 0,
        Success = 1
    }
}
