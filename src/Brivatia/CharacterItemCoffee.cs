/*
 * Tracks how long the coffee has been drunk: Drink adds each frame's time, and the smoke shows
 * until the total reaches timeToDrink.
 */
using UnityEngine;

namespace brivatia
{
public class CharacterItemCoffee : CharacterItemBase {
    
    [Header("Coffee")]
    [SerializeField] GameObject smoke;
    public float timeToDrink = 5.0f;

    public float drankValue = 0f;

    public void Drink(float elapsed) {
        drankValue += elapsed;
        // With timeToDrink 5, smoke stays on through 4.9 accumulated seconds and turns off from 5.
        if (drankValue >= timeToDrink) {
            smoke.SetActive(false);
        } else {
            if (smoke.activeInHierarchy == false) {
                smoke.SetActive(true);
            }
        }
    }
}
}
