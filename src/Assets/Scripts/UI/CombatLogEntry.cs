/*
 * Formats one combat log line as rich text from a damage event, an expertise gain or a plain
 * string, then fades it out and destroys it. Start runs the timer for 5, LateUpdate reads the
 * timer's progress to drive the fade, and OnTimerEnd destroys the entry. The static Log helper
 * spawns a copy at the top of the log root.
 */
using UnityEngine;
using UnityEngine.UI;

public class CombatLogEntry : MonoBehaviour {
    public Text TextLabel;
    public Timer timer;

    public void Init (DamageEvent dmgEvent) {
        // Casting to MonoBehaviour lets Unity's null check catch a destroyed source or target; if
        // either is gone, the label keeps its previous text.
        if (dmgEvent.source as MonoBehaviour != null && dmgEvent.target as MonoBehaviour != null) {
            string s = string.Empty;
            if (dmgEvent.target.ship) {
                if (dmgEvent.target.ship == Player.playerShip) {
                    s += "Player ";
                }
                else {
                    s += dmgEvent.target.ship.name + " ";
                }
            }
            string hex = DamageEvent.GetHexColor(dmgEvent.damageType);
            string sys = dmgEvent.target.gameObject.name;
            string verb = "takes";
            float val = dmgEvent.damage;

            var ss = dmgEvent.target.gameObject.GetComponent<Subsystem>();
            if(dmgEvent.target.ship && ss && ss != dmgEvent.target.ship.hull) {
                // When the hull blocks more than 99%, the line credits the hull with blocking the
                // full amount. Otherwise the subsystem's damage is scaled down: 40 damage with
                // 0.25 blocked shows 30.
                if(dmgEvent.target.ship.hull.dmgBlocked > 0.99f) {
                    sys = "Hull";
                    verb = "blocks";
                }
                else {
                    val *= 1 - dmgEvent.target.ship.hull.dmgBlocked;
                }
            }
            s += "<b>" + sys + "</b>";
            s += " " + verb + " ";
            s += "<b>" + Mathf.RoundToInt(val).ToString() + "</b> ";
            s += "<color=" + hex + ">" + dmgEvent.damageType.ToString() + "</color> ";
            s += "damage";

            TextLabel.text = s;
            TextLabel.color = Color.white;
        }
    }

    public void Init(string expKey, float exp) {
        // Expertise is rounded to a whole number, so 12.6 shows as 13.
        TextLabel.text = "Gained <b>" + Mathf.RoundToInt(exp).ToString() + "</b> expertise with <b>" + expKey + "</b>";
        TextLabel.color = Color.white;
    }

    public void Init(string s) {
        TextLabel.text = s;
        TextLabel.color = Color.white;
    }

    void Start() {
        timer.StartTimer(5);
    }

    void LateUpdate() {
        // Lerp clamps its input, so fadeout falls from 5 to 0 and drops below 1 only in the last
        // fifth of the timer's progress. Used as alpha, it fades the text from 1 to 0; at 90%
        // progress the alpha is 0.5.
        var fadeout = Mathf.Lerp(5.0f, 0.0f, timer.percent);
        if(fadeout < 1.0f) {
            TextLabel.color = new Color(1, 1, 1, Mathf.Lerp(5.0f, 0.0f, timer.percent));
        }
    }

    public void OnTimerEnd(Timer t) {
        // Only this entry's own timer ends it.
        if(t == timer) {
            Destroy(gameObject);
        }
    }

    public static void Log(string s) {
        if (Roots.instance.logEntries) {
            CombatLogEntry entry = Instantiate(Game.library.combatLogEntry);
            entry.transform.SetParent(Roots.instance.logEntries);
            // Making it the first child puts the newest line at the top of the log.
            entry.transform.SetAsFirstSibling();
            entry.Init(s);
        }
    }
}
