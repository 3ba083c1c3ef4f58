// Placeholder for the ZalterixWeather shader, which the game loads by name; no renderer runs here.
