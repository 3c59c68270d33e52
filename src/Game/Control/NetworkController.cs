/*
 * A ship controller subclass that adds no behaviour of its own.
 */
using UnityEngine;

public class NetworkController : ShipController {
}
