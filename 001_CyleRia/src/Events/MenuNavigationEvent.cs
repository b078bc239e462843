/*
 * Prism pub-sub event whose payload, passed to subscribers, is a Type.
 */
using System;
using Prism.Events;

namespace CyleRia.Events
{
    public class MenuNavigationEvent : PubSubEvent<Type>
    {
    }
}
