using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

namespace Velvenia
{
    public static class ImageExtensions
    {
        // Deixa o campo vermelho e volta ao branco
        public static void HighlightError(this Image image)
        {
            image.DOKill();
            image.color = Color.red;
            image.DOColor(Color.white, 0.6f);
        }
    }
}
