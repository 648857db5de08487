/// <summary>
/// Holds a user's registration fields as strings; birthday joins year, month and day with hyphens,
/// so "1990", "5", "7" gives "1990-5-7".
/// </summary>
public class User
{
    public User()
    {
    }

    public string gender;
    public string email;
    public string mobile;
    public string address;
    public string region;
    public string tac;
    public string firstname;
    public string middlename;
    public string lastname;
    public string year;
    public string month;
    public string day;

    public string birthday() {
        return year+"-"+month+"-"+day;
    }
}
