namespace CSBeHereEFModel
{
    using System;
    
    /// <summary>
    /// What holders of a master role may do with holders of the related role: see them, edit them, change
    /// their passes, change their vacations.
    /// </summary>
    public enum RelationType : short
    {
        roleroleCommand = 1,
        roleroleWrite = 2,
        roleroleAuthenticationsEditing = 3,
        roleroleVacationEditing = 4
    }
}
