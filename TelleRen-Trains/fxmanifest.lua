fx_version 'cerulean'
game 'gta5'

version '1.0'

server_script 'TelleRen-Trains.net.dll'
