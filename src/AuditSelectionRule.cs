namespace SPBGCS
{
    /// <summary>
    /// Selection rule of the objects and operations to audit, from the "m_strMBCombo" registry
    /// text ("All", "All but Excluding Selected", "Selected Only").
    /// </summary>
    public enum AuditSelectionRule
    {
        All,
        AllButExcludingSelected,
        SelectedOnly
    }
}
