/*
 * Scene marker for a map object on the region map. It chooses where a label is anchored, forwards
 * clicks, and builds the data needed to restore pooled ships and chests. For objects with a
 * ShipAgent it subscribes to the region interactor in Start and unsubscribes in OnDestroy. This
 * lets the ship stop while the player interacts with its PvP data and start again afterwards. When
 * chest data arrives in the Finished state, a copy of the chest is animated open and turned to
 * face the camera.
 */
using System;
using Data;
using Game.MapObjects.Data;
using Platform;
using UnityEngine;
using UnityEngine.EventSystems;

public class SceneObject : GlobalMapInputRedirect, IPointerClickHandler
{
    /// <summary>
    /// Vertical lift of the label anchor above clan ships, chests and ships.
    /// </summary>
    public const int ClanShipOffset = 8;
    public const int MatchPointOffset = 18;
    private static LazyInjection<Game.Mission.IRegionObjectsInteractor> _regionInteractor = new LazyInjection<Game.Mission.IRegionObjectsInteractor>();

    private Vector3? _constantPosition = null;
    private MapObject _data = null;
    private Transform _particle = null;
    
    public event Action onClick;

    public bool isClanShip { get; set; }
    public bool isMatchPoint { get; set; }

    /// <summary>
    /// The label anchor is chosen in this order: a stored fixed position, the clan ship offset, the
    /// match point offset, then the offset for chest or ship data. Anything else uses the transform
    /// position. A clan ship at y 2 anchors at y 10.
    /// </summary>
    public Vector3 labelAnchorPosition
    {
        get
        {
            if (_constantPosition != null)
                return _constantPosition.Value;

            if (isClanShip)
            {
                var pos = transform.position;
                return new Vector3(pos.x, pos.y + ClanShipOffset, pos.z);
            }

            if (isMatchPoint)
            {
                var pos = transform.position;
                return new Vector3(pos.x, pos.y + MatchPointOffset, pos.z);
            }

            if (_data == null)
                return transform.position;

            if (_data is MapObjectChest || _data is MapObjectShip)
            {
                var pos = transform.position;
                return new Vector3(pos.x, pos.y + ClanShipOffset, pos.z);
            }

            return transform.position;
        }
    }

	private void Start()
	{
        if(GetComponent<ShipAgent>() != null)
        {
            // Checked once at start so a ship spawned during an interaction already in progress
            // stops at once.
            stopIfThisShip(_regionInteractor.instance.currentInteraction);
            _regionInteractor.instance.onInteracted += stopIfThisShip;
            _regionInteractor.instance.onStoppedInteract += startShip;
        }
	}

    private void OnDestroy()
    {
		if (GetComponent<ShipAgent>() != null)
        {
            _regionInteractor.instance.onInteracted -= stopIfThisShip;
            _regionInteractor.instance.onStoppedInteract -= startShip;
        }
    }

    public void update(MapObject data)
    {
        _data = data;

        // For stationary object kinds, the position is recorded the first time data arrives. Later
        // updates never move the label anchor, even if the transform moves.
        if(data != null && _constantPosition == null)
        {
            if(data is MapObjectEncounter || data is MapObjectBoss || data is MapObjectPvPBuilding || data is MapObjectRegion || data is MapObjectWeekly)
            {
                _constantPosition = transform.position;
            }
        }

        Common.Utils.tryCast<MapObjectChest>(data, x => updateChest(x));
    }

    public PoolObjectData getSaveData()
    {
        if(_data is MapObjectShip)
        {
            return getShipPoolObjectData();
        }
    
        if(_data is MapObjectChest)
        {
            return getChestPoolObjectData();
        }

        return null;
    }

    /// <summary>
    /// Clicks are dropped while the map is being dragged, and for ship data whose state is not
    /// Active.
    /// </summary>
    public void OnPointerClick(PointerEventData eventData)
    {
        if (_isDragging)
        {
            return;
        }

        var shipData = _data as MapObjectShip;
        if(shipData != null)
        {
            if(shipData.state != MapObjectShip.State.Active)
            {
                return;
            }
        }

        if (onClick != null) onClick();
    }

    private PoolObjectData getShipPoolObjectData()
    {
        // Saves the pool point name, the position with the y rotation as the fourth component, and
        // the agent's current destination, so ShipPool can restore the ship where it was.
        return new DailyShipBattleData()
        {
            parentName = transform.parent.name,
            position = new Position4D(transform.position.x, transform.position.y, transform.position.z, transform.eulerAngles.y),
            lastDestination = (Position3D)GetComponent<ShipAgent>().currentDestination
        };
    }

    private PoolObjectData getChestPoolObjectData()
    {
        return new PoolObjectData() { parentName = transform.parent.name };
    }

    private void stopIfThisShip(MapObject data)
    {
        var shipData = data as MapObjectPvPShip;
        // The GameObject's name must match the PvP ship id for the stop to apply. ShipPool gives
        // ships their object name when it creates or reuses them.
        if(shipData != null && name == shipData.shipData.shipData.shipId)
        {
            GetComponent<ShipAgent>().shipStopped = true;
        }
    }

    /// <summary>
    /// Any end of an interaction restarts this ship, whichever object was involved.
    /// </summary>
    private void startShip(object dummy)
    {
        GetComponent<ShipAgent>().shipStopped = false;
    }

    private void updateChest(MapObjectChest chestData)
    {
        if(chestData.state == MapObjectChest.State.Finished)
        {
            copyAndAnimatePicking(Camera.main);
        }
    }

    private void detachParticle()
    {
        _particle = transform.Find("OpenChestEffect");
        if (_particle != null)
        {
            _particle.SetParent(transform.parent);
        }
    }

    private void copyAndAnimatePicking(Camera mainCamera)
    {
        if (mainCamera == null)
            return;

        // The animation runs on a duplicate of this object's Animator, with buoyancy turned off on
        // the copy so the bobbing does not fight the animation.
        var animator = GameGUI.GUIUtils.dupe<Animator>(GetComponent<Animator>());
        var buoyancy = animator.GetComponent<GameGraphics.Buoyancy>();
        if (buoyancy != null)
            buoyancy.enabled = false;
        animator.enabled = true;
        animator.SetBool("Opened", true);
        var trans = animator.transform;

        // LookAt is used only to find the yaw toward the camera; the original angles are put back
        // at once. The Rotation behaviour then turns to that yaw itself.
        var angles = trans.transform.localEulerAngles;
        trans.LookAt(mainCamera.transform);
        var newAngles = trans.transform.localEulerAngles;
        trans.transform.localEulerAngles = angles;
        var difference = Mathf.DeltaAngle(angles.y, newAngles.y);

        var rotation = animator.GetBehaviour<GameGUI.Animations.Rotation>();
        rotation.angles = new Vector3(angles.x, newAngles.y, angles.z);
        // Duration grows with the turn angle at 225 degrees per second, kept between 0.4 and 0.8
        // seconds. A 90 degree turn gives 0.4 and a 135 degree turn gives 0.6.
        rotation.duration = Mathf.Clamp(Mathf.Abs(difference / 225f), 0.4f, 0.8f);
        rotation.target = trans;
    }

    private void destroy()
    {
        SceneUtils.disableDestroy(gameObject);
        SceneUtils.disableDestroy(ref _particle);
    }
}
