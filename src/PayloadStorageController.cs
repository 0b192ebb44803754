/*
 * Scene singleton exposing one PayloadStorage asset to other code.
 */
using UnityEngine;

public class PayloadStorageController : MonoSingleton<PayloadStorageController> {

    public PayloadStorage storage;
}
