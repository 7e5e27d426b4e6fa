namespace EvriLix.Shared.Contracts;

/// <summary>
/// The reason a delete is held until the user gives consent.
/// </summary>
public enum HeldDeleteQuestion
{
    UnwitnessedAbsence = 0,
    LargeDelete = 1,

    // The same questions under the names that other versions' callers read.
    Confirm = UnwitnessedAbsence, LargeScale = LargeDelete
}
