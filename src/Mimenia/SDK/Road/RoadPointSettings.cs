using UnityEngine;
using System;

namespace Mimenia.SDK.Road
{
    [Serializable]
    public class RoadPointSettings
    {
        /// <summary>
        /// Used only as a label.
        /// </summary>
        [SerializeField]
        private string  Name;               // Название комбинации
        public RoadPointType Type;          // Тип комбинации дорог
        public Sprite sprite;               // Дефольный спрайт комбинации
        public bool rotateRight;            // Поворот спрайта по часовой стрелке
        public bool rotateLeft;             // Поворот спрайта против часовой стрелки
        public bool flipX;                  // Отзеркаливание по Х
        public bool flipY;                  // Отзеркаливание по Y
    } 
}
