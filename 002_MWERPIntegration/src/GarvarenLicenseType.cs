/// <summary>
/// Names the license kinds; Undefined is zero, so an unset field reads as Undefined.
/// </summary>
internal enum GarvarenLicenseType
{
    Undefined,
    Expiration_Date,
    RLM_Node_Locked,
    RLM_Floating,
    RLM_Roaming
}
