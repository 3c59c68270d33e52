/*
 * Station variant of ShipController that adds no behaviour of its own.
 */
using UnityEngine;

public class StationController : ShipController
{
}
