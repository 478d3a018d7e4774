using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SocialPlatforms;

/// <summary>
/// Item that rides a conveyor spline while travellingSpline is set and falls under physics while it
/// is null; detachTime blocks reattaching for a while after a detach.
/// </summary>
public class RealItemObject : BaseEntity

{
    [SerializeField]public InventorySlot internalSlot;
    [SerializeField] public GameObject model;
    public ItemSpline travellingSpline;
    public float detachTime;
    public Vector3 defaultModelOffset;

    public void AttachToSpline(ItemSpline itemSpline, float specificPosition = -1)
    {
        if (itemSpline != null)
        {
            // set my spline
            GetComponent<FluffyUnderware.Curvy.Controllers.SplineController>().Spline = itemSpline.splineCurve;
            GetComponent<FluffyUnderware.Curvy.Controllers.SplineController>().Speed = itemSpline.beltSpeed;
            // Offset of the item from the nearest spline point; it is computed but never applied
            // here.
            Vector3 perpOffset = transform.position-itemSpline.splineCurve.Interpolate(itemSpline.splineCurve.GetNearestPointTF(transform.position));

            // -1 means "snap to the nearest point on the curve"; any other value is used as the
            // relative position, so 0 starts the item at the spline's head.
            if (specificPosition == -1)
            {
                GetComponent<FluffyUnderware.Curvy.Controllers.SplineController>().RelativePosition = itemSpline.splineCurve.GetNearestPointTF(itemSpline.splineCurve.ToLocalPosition(transform.position));
            } else
            {
                GetComponent<FluffyUnderware.Curvy.Controllers.SplineController>().RelativePosition = specificPosition;
            }

            travellingSpline = itemSpline;

            travellingSpline.travellingItems.Add(gameObject);
            // The list order decides which item counts as "ahead" in Update, so it is re-sorted
            // every time an item joins.
            StartCoroutine(travellingSpline.SortTravellingItems());

        }
    }

    void Start()
    {
        defaultModelOffset = model.transform.localPosition;
    }

    // Update is called once per frame
    void Update()
    {
        // move model back to center
        if (model.transform.localPosition != defaultModelOffset)
        {
            // Eases the visible model back to its resting offset instead of snapping, so the model
            // does not jump while the root moves.
            model.transform.localPosition = Vector3.MoveTowards(model.transform.localPosition, defaultModelOffset, Time.deltaTime * GlobalVariables.Instance.itemSplineCenteringSpeed);
        }

        // Counts down to exactly 0 and stops there, because OnCollisionEnter only reattaches when
        // detachTime == 0.
        if (detachTime > 0)
        {
            detachTime -= Time.deltaTime;
            if (detachTime < 0)
            {
                detachTime = 0;
            }
        }

        // determine if we should be attached to a spline
        if (travellingSpline != null)
        {
            // we are carried along by a spline, don't collide with things
            this.gameObject.GetComponent<Rigidbody>().isKinematic = true;
            
            // grab index of me and whichever item comes before me, space by no more than itemSocialDistance
            if (travellingSpline.travellingItems.IndexOf(gameObject) != 0)
            {
                // The item at index-1 is treated as the one ahead. If the gap along the curve is
                // below itemSocialDistance this item stops. For example, with the item ahead at
                // 3.0, this one at 2.6 and a distance of 0.5, the gap is 0.4, so speed becomes 0.
                if (travellingSpline.travellingItems[travellingSpline.travellingItems.IndexOf(this.gameObject)-1].GetComponent<FluffyUnderware.Curvy.Controllers.SplineController>().AbsolutePosition - this.GetComponent<FluffyUnderware.Curvy.Controllers.SplineController>().AbsolutePosition < travellingSpline.itemSocialDistance)
                {
                    this.GetComponent<FluffyUnderware.Curvy.Controllers.SplineController>().Speed = 0;
                }
                else
                {
                    this.GetComponent<FluffyUnderware.Curvy.Controllers.SplineController>().Speed = travellingSpline.beltSpeed;
                }
            } else
            {
                this.GetComponent<FluffyUnderware.Curvy.Controllers.SplineController>().Speed = travellingSpline.beltSpeed;
            }
            // A paused belt overrides the spacing result, so it is checked after it.
            if (travellingSpline.paused == true)
            {
                this.GetComponent<FluffyUnderware.Curvy.Controllers.SplineController>().Speed = 0;
            }
            
            // determine if we should transfer to a new spline
            if (this.GetComponent<FluffyUnderware.Curvy.Controllers.SplineController>().AbsolutePosition >= this.GetComponent<FluffyUnderware.Curvy.Controllers.SplineController>().Length - travellingSpline.itemDisappearBuffer)
            {
                // reached endpoint

                // get junction either directly or through hierarchy
                SplineJunction junction = travellingSpline.endPoint.GetComponentInParent<SplineJunction>();
                
                // if we're dumping into an inventory
                if (travellingSpline.endPoint.attachedInventory)
                {
                    // before passing control to the inventory on the other side, check if the addition would actually add anything to
                    // worst case this is an extra inventory crawl from item, but it is way better than silently destroying items
                    int originalStackSize = internalSlot.item.stackSize;
                    // AddItem returns the amount left over: 0 means everything fit, and an
                    // unchanged count means nothing fit.
                    int leftoverCount = travellingSpline.endPoint.attachedInventory.AddItem(internalSlot.item);
                    if (leftoverCount == 0)
                    {
                        // the inventory took whole stack! delete this one
                        travellingSpline.travellingItems.Remove(gameObject);
                        // Removed from the list before Destroy so other items never read a
                        // destroyed entry during the same frame.
                        Destroy(gameObject);
                        return;
                    } else
                    {
                        // wasn't empty, check if it's some on spillover
                        if (originalStackSize != leftoverCount)
                        {
                            // Only the leftover stays on the belt; if the stack ends up with no
                            // item data, the object is removed as spent.
                            internalSlot.item.SubtractFromStack(originalStackSize - leftoverCount);

                            // we added to another inventory but not all, so we need to deal with the spillover
                            if (internalSlot.item.rawItemData == null)
                            {
                                travellingSpline.travellingItems.Remove(gameObject);   
                                Destroy(gameObject);
                                return;
                            }
                        }
                        // literally didn't put any inside, keep looping
                        else
                        {
                            // The inventory is full, so the item waits at the end and retries
                            // AddItem every frame.
                            GetComponent<FluffyUnderware.Curvy.Controllers.SplineController>().Speed = 0;
                            return;
                        }
                    }
                }
                // if we're junctioning onto another belt
                else if (junction != null && junction.DetermineAnchorValidity(travellingSpline.endPoint, internalSlot.item))
                {
                    ItemSpline outputSpline = junction.FindOutputSpline(travellingSpline, internalSlot.item);
                    if (outputSpline != null)
                    {
                        travellingSpline.travellingItems.Remove(gameObject);
                        // Removed from the old list first, then attached at position 0, so the
                        // item never sits in two spline lists at once.
                        AttachToSpline(outputSpline, 0);
                        return;
                    }
                }
            }
            
        } else
        {
            // not on spline, we CAN collide
            this.gameObject.GetComponent<Rigidbody>().isKinematic = false;
        }
    }

    private void OnCollisionEnter(Collision collision)
    {
        // Reattaches only when free-falling, once the lockout has expired, and on touching any
        // part of a SplineBuilding.
        if (detachTime == 0 && travellingSpline == null && collision.collider.GetComponentInParent<SplineBuilding>())
        {
            AttachToSpline(collision.collider.GetComponentInParent<SplineBuilding>().itemSpline);
        }
    }

    public void OnDestroy()
    {
        // Keeps the spline list free of destroyed objects when an item is destroyed by other code.
        if (travellingSpline != null)
        {
            travellingSpline.travellingItems.Remove(gameObject);
        }
    }

    public void DetachFromSpline()
    {
        if (travellingSpline != null)
        {
            GetComponent<Rigidbody>().isKinematic = false;
            // Launches the item along the belt tangent at its current position so it flies off the
            // belt instead of dropping straight down.
            GetComponent<Rigidbody>().AddForce(travellingSpline.beltLaunchForce * travellingSpline.splineCurve.GetTangent(GetComponent<FluffyUnderware.Curvy.Controllers.SplineController>().RelativePosition, Space.World));
            travellingSpline.travellingItems.Remove(gameObject);
            GetComponent<FluffyUnderware.Curvy.Controllers.SplineController>().Spline =null;
            travellingSpline = null;
            // Starts the lockout so the item does not instantly reattach to the belt it just left.
            detachTime = GlobalVariables.Instance.itemSplineLockoutTime;
        }
    }
}
