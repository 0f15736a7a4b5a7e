/*
 * Holds licensing data: a sign-up form record that checks its own email, a per-machine record that
 * flattens into one delimited string, and an enumeration of query outcomes. The types share no
 * state and none calls another.
 */
using System;

namespace SharedLicensing;
public class DataEntry
{
    public DataEntry() {}
    public string? FullName { get; set; }
    public string? Email { get; set; }
    public string? Company { get; set; }
    public bool ValidEmail { get; set; }
    public bool Successful()
    {
        try
        {
            Email = Email?.Trim();
            var address= new System.Net.Mail.MailAddress(Email);
            ValidEmail = address.Address == Email ;
        }
        catch
        {
            ValidEmail = false;
        }
        return ValidEmail;
    }
}
public class Input {
    public string? Email { get; set; }
    public string? ComputerId { get; set; }
    public DateTime SignUpDate { get; set; }
    public DateTime LastCheckTime { get; set; }
    public string? Name { get; set; }
    public bool Pro { get; set; }
    public bool LastTimeOk { get; set; }
    public string? AppName { get; set; }
    public int LicenseType { get; set; }
    public Input(string email, string computerId, DateTime signUpDate, DateTime lastCheckTime, string name, bool pro, bool lastTimeOk, string appName, int licenseType = 0)
    {
        Email = email;
        ComputerId = computerId;
        SignUpDate = signUpDate;
        LastCheckTime = lastCheckTime;
        Name = name;
        Pro = pro;
        LastTimeOk = lastTimeOk;
        AppName = appName;
        LicenseType = licenseType;

    }
    public string ToJObject()
    {
        string[] items = new string[] { ComputerId??"", Name??"", Email??"", Pro?"1":"0" };
        return String.Join("__sep__", items);
    }
}
public enum  QueryResult { NotInDB, NoConnection, TrialValid,ProValid,LicenseInvalid, NotChecked, TrialSuccessfullyActivated, TrialNotSuccessfullyActivated, SignUpFormOK, SignUpFormNotOK,NotAssigned, LambdaException, OtherException, CouldNotSignUp, UnAssigned, EnterpriseValid, Admin, NorNecessary, Pro, Free, TrialSignUpFailed, ErrorWebError, ErrorCode921, ErrorCode932, ErrorCode942}
