/*
 * Shows one arm type's remaining count as an "x" label and hides the button when none are left.
 * For types other than Frenzy and Bionico, a drop below the last count runs a ten-second fill
 * cooldown.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace Evrivo
{
    public class ArmButtom : MonoBehaviour
    {
        public ArmType type;
        public Text amountText;
        public Image fill;

        private int oldAmount;

        public void Refresh(string amount, bool cooldown = true)
        {
            if (int.Parse(amount) <= 0)
            {
                fill.fillAmount = 1f;
                cooldown = false;
                gameObject.SetActive(false);
            }
            else
            {
                gameObject.SetActive(true);
                fill.fillAmount = 0f;
            }

            amountText.text = "<size=40>x</size>" + amount;

            if (type == ArmType.Frenzy || type == ArmType.Bionico)
            {
                return;
            }

            // Example: with oldAmount 3, a refresh with "2" sets the fill to 1 and drains it to 0
            // over 10 s.
            if (cooldown && int.Parse(amount) < oldAmount)
            {
                fill.fillAmount = 1f;
                fill.DOFillAmount(0f, 10f);
            }

            oldAmount = int.Parse(amount);
        }
    }
}
