/*
 * Defines InfoTypes, five levels numbered 0 (Off) to 4 (Question).
 */
using LogServices;

using Prism.Events;

namespace Infrastructure.Events
{
    public enum InfoTypes
    {
        Off, Info, Warning, Error, Question
    }
}
