/*
 * List view of donators. Create instantiates each DonatorsElement, gives it the local player's id
 * and keeps track of it. setUpdateUsers then finds an element by user id and refreshes its user
 * info when updates arrive.
 */
using UnityEngine;
using GameGUI;
using GameGUI.Windows.Clan;
using Data.GameObjects;

public class DonatorView : UserView<DonatorsElement, Data.GameObjects.Clan.GODonatorsInfo>
{
    public DonatorView()
    {

    }
    
    public override ICarouselItem<Data.GameObjects.Clan.GODonatorsInfo> Create(RectTransform parent)
    {
        var result = userPrefab.gameObject.InstantiateInParent<DonatorsElement>(parent, false);
        result.SetEnvironment(_playerState.instance.id);
        userElements.Add(result);
        return result;
    }

    protected override void setUpdateUsers(GOUserInfoWrapper userInfo)
    {
        DonatorsElement duser = userElements.Find(x => x.user_id == userInfo.id);
        if (duser != null)
        {
            duser.setUserInfo(userInfo);
        }
    }
}
