/*
 * MonoBehaviour with Text fields for a clan's name, member count and live members, plus setData
 * and changeLiveMembers entry points.
 */
using UnityEngine;
using UnityEngine.UI;

public class ClanInfo : MonoBehaviour
{
    public Text clanName;
    public Text membersCount;
    public Text liveMembers;

    public void setData(string clanName, int membersCount)
    {
    }

    public void changeLiveMembers(int members)
    {

    }
}
